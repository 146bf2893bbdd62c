// Stands in for MAUI's Android layer: MauiApplication and MauiAppCompatActivity do at start what
// the platform does (build the MauiApp, install the phone's services and the UI thread's
// dispatcher, create the App and its Window, give shown pages a handler); Platform.CurrentActivity.
using System.Reflection;
using Android.OS;
using Android.Runtime;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Dispatching;
using Stubs.Host;

namespace Microsoft.Maui
{
	public abstract class MauiApplication : Android.App.Application, IPlatformApplication
	{
		protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

		public static MauiApplication Current { get; private set; }
		public IServiceProvider Services { get; private set; }
		public IApplication Application { get; private set; }
		internal IMauiContext Context { get; private set; }
		internal Controls.Window Window { get; private set; }

		protected abstract MauiApp CreateMauiApp();

		// Runs on the UI thread. The app's data live in their own folder, as on a phone.
		public override void OnCreate()
		{
			Current = this;
			IPlatformApplication.Current = this;
			var ui = (UiThread)SynchronizationContext.Current;
			string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), GetType().Assembly.GetName().Name);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(root, "files")).FullName);
			typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
				.Invoke(null, new object[] { (Func<bool>)(() => ui.IsCurrent), (Action<Action>)ui.Post });
			DispatcherProvider.SetCurrent(ui);
			Phone.Install(root);
			base.OnCreate();

			var app = CreateMauiApp();
			Services = app.Services;
			Headless.MapAll(Services);
			Context = new MauiContext(new HostServices(Services));
			Application = Services.GetRequiredService<IApplication>();
			Application.ToHandler(Context);
			Window = (Controls.Window)Application.CreateWindow(new ActivationState(Context));
		}
	}

	public class MauiAppCompatActivity : Android.App.Activity
	{
		internal static MauiAppCompatActivity Current;

		// Gives the window and each page shown a handler, then shows the app's main page.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var app = MauiApplication.Current;
			var window = app.Window;
			var application = (Controls.Application)app.Application;
			Current = this;
			application.DescendantAdded += (s, e) =>
			{
				if (e.Element is Page || (e.Element is VisualElement && e.Element.Parent?.Handler != null))
					Show(e.Element);
			};
			window.ToHandler(app.Context);
			IWindow w = window;
			w.Created();
			Show(window.Page);
			if (window.Page is Shell shell)
			{
				shell.Navigated += (s, e) => Content(shell);
				Content(shell);
			}
			w.Resumed();
			w.Activated();

			void Show(Element e)
			{
				if (e.Handler == null)
					e.ToHandler(app.Context);
			}

			// The platform's shell renderer makes the shown section's page, and the screen gives
			// the pages its size.
			void Content(Shell shell)
			{
				if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
					Show(content.GetOrCreateContent());
				var display = DeviceDisplay.Current.MainDisplayInfo;
				shell.Layout(new Rect(0, 0, display.Width / display.Density, display.Height / display.Density));
			}
		}

		public override void OnBackPressed()
		{
			if (!((IWindow)MauiApplication.Current.Window).BackButtonClicked())
				base.OnBackPressed();
		}
	}
}

namespace Microsoft.Maui.ApplicationModel
{
	public static class PlatformExtensions
	{
		extension(Platform)
		{
			public static Android.App.Activity CurrentActivity => MauiAppCompatActivity.Current;
		}
	}
}
