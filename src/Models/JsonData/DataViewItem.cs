/*
 * Names a data view list and whether the account uses it.
 */
namespace RemotePLC.Models.JsonData
{
    public class DataViewItem
    {
        public string ListName { get; set; }
        public bool UseThisList { get; set; }
    }
}
