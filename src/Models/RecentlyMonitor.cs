namespace RemotePLC.Models
{
    /// <summary>
    /// A Recently row as shown on the Monitor page, with its module's icon.
    /// </summary>
    public class RecentlyMonitor
    {
        public ImageSource ImgRecently { get; set; }
        public string RecentModule { get; set; }
        public string RecentItem { get; set; }
    }
}
