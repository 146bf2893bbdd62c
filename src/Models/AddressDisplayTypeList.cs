/*
 * Pairs an address data type's short and full names with the color used for that type.
 */
using Microsoft.Maui.Graphics;

namespace RemotePLC.Models
{
    public class AddressDisplayTypeList
    {
        public string AddressDataType { get; set; }
        public string AddressDataTypeFullName { get; set; }
        public Color TypeColor { get; set; }
    }
}
