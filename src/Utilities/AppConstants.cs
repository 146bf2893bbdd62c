namespace RemotePLC.Utilities
{
    public static class AppConstants
    {
        public static class PreferenceKeys
        {
            // The screen orientation kept as an Android.Content.Res.Orientation value.
            public const string AppOrientation = "AppOrientation";
        }
    }
}
