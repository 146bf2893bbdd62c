/*
 * Shows the toast text through HelperFunc.ShowToast when it is non-empty. If that throws, a
 * main-page alert shows the failure message instead.
 */
using RemotePLC.ViewModels;

namespace RemotePLC.Utilities;
public static class ErrorLogging
{
    public static void LogError(string debugInfo, string toast = "")
    {
        try
        {
            // show toast
            if (!string.IsNullOrEmpty(toast))
            {
                HelperFunc.ShowToast(toast);
            }

        }
        catch (Exception e)
        {
            Application.Current.MainPage.DisplayAlert("", "Error logging failed. " + e.Message, "Cancel");
        }
    }
}
