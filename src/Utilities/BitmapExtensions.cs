using SkiaSharp;

namespace RemotePLC.Utilities
{
    public static class BitmapExtensions
    {
        /// <summary>
        /// Decodes the picture embedded as resourceId in the assembly of type; null when there is
        /// no such resource.
        /// </summary>
        public static SKBitmap LoadBitmapResource(Type type, string resourceId)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(resourceId))
            {
                if (stream == null)
                {
                    return null;
                }
                return SKBitmap.Decode(stream);
            }
        }
    }
}
