/*
 * One named data view list and its rows, as stored in ViewLists.
 */
namespace RemotePLC.Models.JsonData
{
    public class DataViewJsonData
    {
        public string ListName { get; set; }
        public List<ViewItem> ViewItems { get; set; }
    }
}
