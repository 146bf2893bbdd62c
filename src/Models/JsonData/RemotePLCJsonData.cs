namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// Settings of one account. ViewSelect holds one 0/1 flag per data view layout (5, in
    /// DataView_ViewVM.ViewList order); DefaultView is the index of the layout shown first.
    /// </summary>
    public class RemotePLCJsonData
    {
        public string AccountName { get; set; }
        public RemotePLCSettingItems RemotePLCSettingItems { get; set; }
        public List<int> ViewSelect { get; set; }
        public int DefaultView { get; set; }
    }
}
