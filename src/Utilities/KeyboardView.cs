/*
 * Declares a Grid subclass that adds no members or behavior.
 */
using Microsoft.Maui.Controls;

namespace RemotePLC.Utilities
{
    public class KeyboardView : Grid
    {
    }
}
