// Stands in for Mono.Android's Android.Views, Android.Views.InputMethods, Android.Widget and
// Android.Graphics.Drawables: the view, touch and keyboard members the app calls.
using Android.OS;

namespace Android.Views
{
	public class View
	{
		internal static View Focused;

		/// <summary>
		/// Always null here; on Android an attached view returns its window's token.
		/// </summary>
		public IBinder WindowToken => null;

		public void RequestFocus() => Focused = this;

		public void ClearFocus()
		{
			if (Focused == this)
				Focused = null;
		}
	}

	public class Window
	{
		public SoftInput SoftInputMode { get; private set; }

		public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
	}

	[Flags]
	public enum SoftInput { AdjustResize = 0x10 }

	public enum MotionEventActions { Down = 0, Up = 1 }

	public class MotionEvent
	{
		internal MotionEvent(MotionEventActions action) => Action = action;

		public MotionEventActions Action { get; }
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags { None = 0 }

	public class InputMethodManager
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}

namespace Android.Widget
{
	public class EditText : Views.View
	{
		public Graphics.Drawables.Drawable Background { get; set; } = new();
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable { }
}
