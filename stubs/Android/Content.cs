// Stands in for Mono.Android's Android.Content (Context, Intent), Android.Content.PM/Res,
// Android.Provider.Settings, Android.Net.Wifi and Android.Manifest: the members the app calls.
// Started activities are recorded in Context.StartedActivities.
using System.Security.Cryptography;
using System.Text;

namespace Android.Content
{
	public class Context
	{
		public const string WifiService = "wifi";
		public const string InputMethodService = "input_method";

		public static readonly List<Intent> StartedActivities = new();
		public static event Action<Intent> ActivityStarted;
		internal static readonly HashSet<string> Granted = new();
		static readonly Dictionary<string, object> services = new();

		public ContentResolver ContentResolver { get; } = new();

		/// <summary>
		/// Only the wifi and input method names give a service here; any other name gives null,
		/// where Android returns the matching system service.
		/// </summary>
		public object GetSystemService(string name)
		{
			lock (services)
			{
				if (!services.TryGetValue(name, out var s))
					services[name] = s = name switch
					{
						WifiService => new Net.Wifi.WifiManager(),
						InputMethodService => new Views.InputMethods.InputMethodManager(),
						_ => null
					};
				return s;
			}
		}

		public virtual void StartActivity(Intent intent)
		{
			lock (StartedActivities)
				StartedActivities.Add(intent);
			ActivityStarted?.Invoke(intent);
		}
	}

	public class ContentResolver { }

	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000 }

	public class Intent
	{
		public string Action { get; private set; }
		public ActivityFlags Flags { get; private set; }

		public Intent SetAction(string action)
		{
			Action = action;
			return this;
		}

		public Intent AddFlags(ActivityFlags flags)
		{
			Flags |= flags;
			return this;
		}

		public override string ToString() => $"Intent {{ act={Action} flg=0x{(int)Flags:x} }}";
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => Which = which;

		public int Which { get; }
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }

	public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400,
		SmallestScreenSize = 0x800, Density = 0x1000
	}
}

namespace Android.Content.Res
{
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			// Android's id is 16 hex digits per device; here it comes from this machine's id.
			public static string GetString(Content.ContentResolver resolver, string name)
			{
				// Any setting other than the Android id gives null here, where Android returns the
				// stored value.
				if (name != AndroidId)
					return null;
				string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
				return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machine)))[..16].ToLowerInvariant();
			}
		}
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager
	{
		public MulticastLock CreateMulticastLock(string tag) => new(tag);

		public class MulticastLock
		{
			readonly string tag;
			bool counted = true;
			int count;

			internal MulticastLock(string tag) => this.tag = tag;

			public bool IsHeld => count > 0;

			public void SetReferenceCounted(bool refCounted) => counted = refCounted;

			public void Acquire() => count = counted ? count + 1 : 1;

			public void Release()
			{
				if (count == 0)
					throw new InvalidOperationException("MulticastLock under-locked " + tag);
				count = counted ? count - 1 : 0;
			}
		}
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
			public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
		}
	}
}
