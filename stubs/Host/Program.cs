// Stands in for the phone: Android creates the app's MainApplication and MainActivity and calls
// their OnCreate; then the shown page is printed as text after each typed command.
using System.Reflection;
using Android.Runtime;
using SkiaSharp.Views.Maui.Controls;
using Stubs.Host;
using ZXing.Net.Maui.Controls;

var app = Assembly.Load("RemotePLC");
AppHost.Said += Console.WriteLine;
CommunityToolkit.Maui.Alerts.Toast.Shown += text => Console.WriteLine("[toast] " + text);
AppHost.Start(
	() => (MauiApplication)Activator.CreateInstance(app.GetType("RemotePLC.MainApplication", true), IntPtr.Zero, JniHandleOwnership.DoNotTransfer),
	() => (MauiAppCompatActivity)Activator.CreateInstance(app.GetType("RemotePLC.MainActivity", true)));

var commands = new Dictionary<string, (string Help, Action<string> Run)>
{
	["tap"] = ("tap TEXT|NAME      taps an element or list row", a => Console.Write(AppHost.Tap(a) ? "" : "(nothing happens)\n")),
	["type"] = ("type NAME TEXT     types into an entry (\\n at the end presses return)",
		a => AppHost.Type(a.Split(' ', 2)[0], a.Split(' ', 2).ElementAtOrDefault(1)?.Replace("\\n", "\n") ?? "")),
	["answer"] = ("answer BUTTON      presses a button of the open alert", AppHost.Answer),
	["back"] = ("back               the phone's back button", _ => AppHost.Back()),
	["sleep"] = ("sleep              the app goes to the background", _ => AppHost.Sleep()),
	["resume"] = ("resume             the app comes back", _ => AppHost.Resume()),
	["png"] = ("png NAME FILE      saves a canvas's last picture as PNG",
		a => Console.WriteLine(AppHost.Run(() => ((SKCanvasView)AppHost.Find(a.Split(' ', 2)[0])).SaveAsPng(a.Split(' ', 2)[1])) ? "saved" : "(nothing drawn yet)")),
	["camera"] = ("camera FILE        hands a picture to the camera view",
		a => Console.WriteLine(AppHost.Run(() => AppHost.Shown.OfType<CameraBarcodeReaderView>().First().Feed(a)) ?? "(no code in the picture)")),
	["pref"] = ("pref KEY VALUE     sets a preference, e.g. pref BroadcastAddress 10.77.0.255",
		a => Preferences.Set(a.Split(' ', 2)[0], a.Split(' ', 2).ElementAtOrDefault(1) ?? "")),
	["page"] = ("page               shows the page again", _ => { }),
};

Console.Write(AppHost.Dump());
for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
{
	string name = line.Split(' ')[0], arg = line[name.Length..].Trim();
	if (!commands.TryGetValue(name, out var command))
	{
		Console.WriteLine(string.Join("\n", commands.Values.Select(c => c.Help).Append("quit")));
		continue;
	}
	try
	{
		command.Run(arg);
		AppHost.Settle(300);
	}
	catch (Exception ex)
	{
		Console.WriteLine("! " + ex.Message);
	}
	Console.Write(AppHost.Dump());
}
