namespace RemotePLC.Models.JsonData
{
    /// <summary>
    /// One row of a data view. AddrKey points into the address table; Address is the text shown
    /// (e.g. "DS1"). Min and Max are decimal text (hex digits for HEX types), empty for the type's
    /// range; Length is the TEXT length.
    /// </summary>
    public class ViewItem
    {
        public int AddrKey { get; set; }
        public string Address { get; set; }
        public bool ReadOnly { get; set; }
        public string Max { get; set; }
        public string Min { get; set; }
        public int Length { get; set; }
    }
}
