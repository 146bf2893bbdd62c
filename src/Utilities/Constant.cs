namespace RemotePLC.Utilities
{
    /// <summary>
    /// App-wide settings and state shared by the pages, the comm layer and the app's lifecycle.
    /// </summary>
    public static class Constant
    {
        public enum AppMode
        {
            ModeWiFi,
            ModeBLE
        }

        public static AppMode APPMODE { get; set; }

        // Idle time (ms) after the last browse reply before the browse socket is closed.
        public const int BroadcastRecvTimeout = 1000;

        // Unset sleep/resume times are DateTime.MinValue.
        public static DateTime dtLastSleepTime = DateTime.MinValue;
        public static DateTime dtLastResumeTime = DateTime.MinValue;

        // False while a login or reconnect runs, so back is not performed on top of it.
        public static bool bIsBackToBePerformed = true;
        public static bool IsActionSheetVisible;
        public static bool bIsPinchUpdated;

        // Each pattern matches a whole entry as it is typed, so partial input is accepted.
        public const string REGEX_INT = @"^-?[0-9]*$";
        public const string REGEX_FLOAT = @"^-?[0-9]*\.?[0-9]*$";
        public const string REGEX_HEX = @"^[0-9A-Fa-f]*$";
        public const string REGEX_TEXT = @"^[\x20-\x7E]*$";
        public const int CHAR_MIN_RANGE = 1;

        public static ImageSource ImgBack(bool isDark)
        {
            return ImageSource.FromFile(isDark ? "arrow_back_dark.png" : "arrow_back_fill0_wght400_grad0_opsz.png");
        }

        public static ImageSource ImgRefresh()
        {
            return ImageSource.FromFile("refresh_fill0_wght400_grad0_opsz.png");
        }
    }
}
