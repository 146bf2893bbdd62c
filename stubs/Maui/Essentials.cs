// Stands in for MAUI Essentials' Android implementations (on plain net10.0 they throw): the
// phone's preferences and secure storage (one JSON file in the app data folder), device, display,
// connectivity, file system, vibration, flashlight, launcher and browser.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Stubs.Host
{
	sealed class Phone : IPreferences, ISecureStorage, IDeviceInfo, IDeviceDisplay, IConnectivity, IFileSystem,
		IVibration, IFlashlight, ILauncher, IBrowser
	{
		readonly string root, prefsFile;
		readonly Dictionary<string, Dictionary<string, string>> prefs;

		Phone(string root)
		{
			this.root = root;
			prefsFile = Path.Combine(AppDataDirectory, "preferences.json");
			prefs = File.Exists(prefsFile)
				? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(prefsFile))
				: new();
		}

		// Gives the Essentials facades these implementations through their internal setters.
		internal static void Install(string root)
		{
			var phone = new Phone(root);
			foreach (var t in new[] { typeof(Preferences), typeof(SecureStorage), typeof(DeviceInfo), typeof(DeviceDisplay),
				typeof(Connectivity), typeof(FileSystem), typeof(Vibration), typeof(Flashlight), typeof(Launcher), typeof(Browser) })
				(t.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)
					?? t.GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic)).Invoke(null, new object[] { phone });
		}

		// Preferences
		Dictionary<string, string> Shared(string name) =>
			prefs.TryGetValue(name ?? "", out var d) ? d : prefs[name ?? ""] = new();

		T Locked<T>(Func<T> f, bool save)
		{
			lock (prefs)
			{
				var r = f();
				if (save)
				{
					Directory.CreateDirectory(AppDataDirectory);
					File.WriteAllText(prefsFile, JsonSerializer.Serialize(prefs));
				}
				return r;
			}
		}

		public bool ContainsKey(string key, string sharedName) => Locked(() => Shared(sharedName).ContainsKey(key), false);
		public void Remove(string key, string sharedName) => Locked(() => Shared(sharedName).Remove(key), true);
		public void Clear(string sharedName) => Locked(() => prefs.Remove(sharedName ?? ""), true);
		public void Set<T>(string key, T value, string sharedName) => Locked(() => Shared(sharedName)[key] = JsonSerializer.Serialize(value), true);
		public T Get<T>(string key, T defaultValue, string sharedName) =>
			Locked(() => Shared(sharedName).TryGetValue(key, out var s) ? JsonSerializer.Deserialize<T>(s) : defaultValue, false);

		// SecureStorage: its own shared name, as Android keeps it apart from the app's preferences.
		const string Secure = "SecureStorage";
		public Task<string> GetAsync(string key) => Task.FromResult(Get<string>(key, null, Secure));
		public Task SetAsync(string key, string value)
		{
			Set(key, value, Secure);
			return Task.CompletedTask;
		}
		public bool Remove(string key) => Locked(() => Shared(Secure).Remove(key), true);
		public void RemoveAll() => Clear(Secure);

		// DeviceInfo: an Android phone.
		public string Model => "Phone";
		public string Manufacturer => "Stand-in";
		public string Name => Environment.MachineName;
		public string VersionString => "14";
		public Version Version => new(14, 0);
		public DevicePlatform Platform => DevicePlatform.Android;
		public DeviceIdiom Idiom => DeviceIdiom.Phone;
		public DeviceType DeviceType => DeviceType.Virtual;

		// DeviceDisplay: a portrait phone, 1080 x 2400 px at 2.625 px per unit.
		public bool KeepScreenOn { get; set; }
		public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
		public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }

		// Connectivity: on Wi-Fi.
		public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
		public NetworkAccess NetworkAccess => NetworkAccess.Internet;
		public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }

		// FileSystem: the app's packaged files are those in its output folder.
		public string AppDataDirectory => Path.Combine(root, "files");
		public string CacheDirectory => Path.Combine(root, "cache");
		public Task<Stream> OpenAppPackageFileAsync(string filename) =>
			Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
		public Task<bool> AppPackageFileExistsAsync(string filename) =>
			Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));

		// Vibration and flashlight: said by the host.
		public bool IsSupported => true;
		public void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));
		public void Vibrate(TimeSpan duration) => AppHost.Say($"[vibrate {duration.TotalMilliseconds} ms]");
		public void Cancel() { }
		public Task<bool> IsSupportedAsync() => Task.FromResult(true);
		public Task TurnOnAsync() => Torch("on");
		public Task TurnOffAsync() => Torch("off");
		static Task Torch(string state)
		{
			AppHost.Say($"[flashlight {state}]");
			return Task.CompletedTask;
		}

		// Launcher and browser: what was opened is recorded in AppHost.Opened.
		public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
		public Task<bool> OpenAsync(Uri uri) => Open(uri.ToString());
		public Task<bool> OpenAsync(OpenFileRequest request) => Open(request.File.FullPath);
		public Task<bool> TryOpenAsync(Uri uri) => Open(uri.ToString());
		public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Open(uri.ToString());
		static Task<bool> Open(string what)
		{
			lock (AppHost.Opened)
				AppHost.Opened.Add(what);
			AppHost.Say("[opened] " + what);
			return Task.FromResult(true);
		}
	}
}
