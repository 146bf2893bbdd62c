/*
 * Returns the app's requested theme; the static AppTheme property is separate, settable storage.
 */
using Microsoft.Maui.ApplicationModel;
namespace RemotePLC.Utilities;
public class GetCurrentTheme
{
    public static AppTheme AppTheme { get; set; }

    public static AppTheme GetCurrentThemeName()
    {
        return Application.Current.RequestedTheme;
    }
}
