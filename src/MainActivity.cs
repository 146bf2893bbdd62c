/*
 * Hosts the MAUI app as its single portrait Android activity. On creation it asks for the runtime
 * permissions that BLE scanning needs, then publishes itself through Instance. It also hides the
 * soft keyboard when the user touches down while a text field has focus. The system back button
 * becomes a message for the current page instead of the default back action.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Google.Android.Material.Dialog;
using Android.OS;
using Microsoft.Maui.ApplicationModel;
using RemotePLC.Utilities;
using CommunityToolkit.Mvvm.Messaging;
using RemotePLC.Messages;

namespace RemotePLC
{
    /// <summary>
    /// The listed configuration changes are handled in place, so rotation or theme changes do not
    /// recreate the activity and rerun OnCreate.
    /// </summary>
    [Activity(Icon = "@mipmap/ic_launcher", Theme = "@style/Maui.MainTheme.NoActionBar", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : MauiAppCompatActivity
    {
        public static MainActivity Instance { get; set; }

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);
                RequestedOrientation = ScreenOrientation.Portrait;

                // Older versions tie BLE scanning to location permission; newer ones use the
                // BluetoothScan and BluetoothConnect permissions instead.
                if (Build.VERSION.SdkInt <= BuildVersionCodes.R)
                {
                    // For Android version 30 (Android 11) and lower
                    var hasLocation = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                    if (hasLocation != PermissionStatus.Granted)
                    {
                        var res = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        if (res != PermissionStatus.Granted)
                        {
                            // The outcome of this second request is not checked, and the code goes
                            // on either way.
                            await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                        }
                    }
                }
                else if ((ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.BluetoothScan) != Permission.Granted) ||
                         (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.BluetoothConnect) != Permission.Granted))
                {
                    string[] permissions =
                    {
                        Android.Manifest.Permission.BluetoothScan,
                        Android.Manifest.Permission.BluetoothConnect
                    };

                    // This request is not awaited, and 6 is the request code echoed back to the
                    // permission result callback.
                    ActivityCompat.RequestPermissions(this, permissions, 6);
                }
                // Instance is assigned only after the permission steps, which may await, have
                // finished.
                Instance = this;
                Window.SetSoftInputMode(SoftInput.AdjustResize);
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MainActivity::OnCreate Failed. " + ex.Message, "");
            }
        }

        public override bool DispatchTouchEvent(MotionEvent? e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                Android.Views.View view = CurrentFocus;

                if (view is Android.Widget.EditText)
                {
                    view.ClearFocus();

                    InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
                }
            }
            // The touch is still dispatched, so the tapped view receives it after the keyboard is
            // hidden.
            return base.DispatchTouchEvent(e);
        }

        public override void OnBackPressed()
        {
            try
            {
                // Last() throws on an empty stack, which the catch logs.
                Page page = Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last();
                if (page != null)
                {
                    // Matches the page's type name, which object.ToString returns unless
                    // overridden. base.OnBackPressed is never called, so back on StartMenu does
                    // nothing and on other pages the page decides through the message.
                    if (!page.ToString().Contains("StartMenu"))
                    {
#pragma warning disable MVVMTK0034 // Direct instantiation of the 'WeakReferenceMessenger' type is not recommended, and the 'WeakReferenceMessenger.Default' property should be used instead.
                        WeakReferenceMessenger.Default.Send(new MyMessage("SystemBackPressed"));
#pragma warning restore MVVMTK0034 // Direct instantiation of the 'WeakReferenceMessenger' type is not recommended, and the 'WeakReferenceMessenger.Default' property should be used instead.
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLogging.LogError("MainActivity::OnBackPressed Failed. " + ex.Message, "Failed to process back.");
            }
        }
    }
}
