using RemotePLC.ViewModels;

namespace RemotePLC.Utilities;
public static class ErrorLogging
{
    public static void LogError(string debugInfo, string toast = "")
    {
        try
        {
            // show toast
            string sToast = toast;
            if (!string.IsNullOrEmpty(sToast))
            {
                HelperFunc.ShowToast(sToast);
            }

        }
        catch (Exception e)
        {
            Application.Current.MainPage.DisplayAlert("", "Error logging failed. " + e.Message, "Cancel");
        }
    }
}
