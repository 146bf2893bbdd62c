namespace RemotePLC.CustomRenderer
{
    /// <summary>
    /// An Editor whose AutoSize growth stops at MaxHeight; longer text then scrolls inside it.
    /// </summary>
    public class EditorMaxHeight : Editor
    {
        public double MaxHeight
        {
            get => MaximumHeightRequest;
            set => MaximumHeightRequest = value;
        }

        public EditorMaxHeight()
        {
            MaxHeight = EditorMaxHeightOverride.DefaultMaxHeight;
        }
    }

    public static class EditorMaxHeightOverride
    {
        public static double DefaultMaxHeight = 100;
        public static double IncreasedMaxHeight = 150;
    }
}
