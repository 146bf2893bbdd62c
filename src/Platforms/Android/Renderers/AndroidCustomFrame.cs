#pragma warning disable CS0618 // Type or member is obsolete
#pragma warning disable CS0612 // Type or member is obsolete
using Android.Content;
using Color = Android.Graphics.Color;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using RemotePLC.Platforms.Android.Renderers;

namespace RemotePLC.Platforms.Android.Renderers
{
    /// <summary>
    /// Frame renderer on the obsolete compatibility API, hence the suppressed warnings around this
    /// file; it adds no behaviour beyond the base renderer.
    /// </summary>
    public class AndroidCustomFrame : FrameRenderer
    {
        /// <summary>
        /// Android renderers need the Context constructor to be created by the compatibility layer.
        /// </summary>
        public AndroidCustomFrame(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Frame> e)
        {
            base.OnElementChanged(e);
        }
    }
}
#pragma warning restore CS0612 // Type or member is obsolete
#pragma warning restore CS0618 // Type or member is obsolete
