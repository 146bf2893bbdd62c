// Stands in for the AndroidX.Core and Material packages and Android's generated resource class:
// the permission calls MainActivity makes, the namespaces it imports, and the base of Resource.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static Permission CheckSelfPermission(Context context, string permission)
		{
			lock (Context.Granted)
				return Context.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
		}
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		// The phone's user allows what is asked.
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			lock (Context.Granted)
				Context.Granted.UnionWith(permissions);
		}
	}
}

namespace Google.Android.Material.Dialog
{
	public class MaterialAlertDialogBuilder { }
}

namespace Android.Bluetooth
{
	public class BluetoothClass { }
}

namespace _Microsoft.Android.Resource.Designer
{
	public class ResourceConstant { }
}
