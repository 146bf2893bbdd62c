// Stands in for Mono.Android's Android.App, Android.OS and Android.Runtime: the application,
// activity and AlertDialog members the app calls. A dialog's Show() goes to the Showing hook.
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Application : Context
	{
		public static Context Context { get; private set; }

		public Application() => Context = this;

		public virtual void OnCreate() { }
	}

	public class Activity : Context
	{
		public ScreenOrientation RequestedOrientation { get; set; }
		public Views.Window Window { get; } = new();
		public Views.View CurrentFocus => Views.View.Focused;

		protected virtual void OnCreate(Bundle savedInstanceState) { }

		// Android's own entry to OnCreate, used by the host.
		internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

		/// <summary>
		/// Consumes every touch without dispatching it; Android's Activity passes the touch on to
		/// the window and its views.
		/// </summary>
		public virtual bool DispatchTouchEvent(Views.MotionEvent e) => true;

		/// <summary>
		/// Does nothing unless overridden; Android's default closes the activity.
		/// </summary>
		public virtual void OnBackPressed() { }
	}

	public class AlertDialog
	{
		public static event Action<AlertDialog> Showing;

		public string Message { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public bool CanceledOnTouchOutside { get; private set; } = true;
		public readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

		public void SetMessage(string message) => Message = message;
		public void SetCancelable(bool flag) => Cancelable = flag;
		public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Put(text, -1, handler);
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => Put(text, -2, handler);

		void Put(string text, int which, EventHandler<DialogClickEventArgs> handler)
		{
			Buttons.RemoveAll(b => b.Which == which);
			Buttons.Add((text, which, handler));
		}

		public void Show() => Showing?.Invoke(this);

		// What a press of one of its buttons does.
		public void Click(string text)
		{
			foreach (var b in Buttons.Where(b => b.Text == text).ToList())
				b.Handler?.Invoke(this, new DialogClickEventArgs(b.Which));
		}

		public class Builder
		{
			public Builder(Context context) { }

			public AlertDialog Create() => new();
		}
	}
}

namespace Android.OS
{
	public class Bundle { }

	public interface IBinder { }

	public enum BuildVersionCodes { R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>
			/// Fixed at API 34 here; on a phone it is the device's own level.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
