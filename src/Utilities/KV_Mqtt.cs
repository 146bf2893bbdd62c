using Microsoft.Maui.Controls;
using RemotePLC.FENVOTIXComm;
using RemotePLC.Resources.Font;

namespace RemotePLC.Utilities
{
    public class KV_Mqtt : Grid
    {
    }
}
