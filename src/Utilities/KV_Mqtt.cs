/*
 * Declares a Grid subclass that adds no members or behavior.
 */
using Microsoft.Maui.Controls;
using RemotePLC.FENVOTIXComm;

namespace RemotePLC.Utilities
{
    public class KV_Mqtt : Grid
    {
    }
}
