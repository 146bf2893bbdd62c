/*
 * Android Entry handler that lets the base handler connect the native AppCompatEditText, then
 * makes its background transparent, dropping the default Android field background.
 */
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.Handlers;

namespace RemotePLC.Platforms.Android.Renderers
{
    public class AndroidCustomEntry : EntryHandler
    {
        protected override void ConnectHandler(AppCompatEditText platformView)
        {
            base.ConnectHandler(platformView);
            platformView.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
        }
    }
}
