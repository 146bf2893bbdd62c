// Stand-in for the PLC device: the console that runs it.
// Options: --bind ADDRESS (0.0.0.0) --udp PORT (25425) --ble PORT (25426) --sample DIR.
// Commands: set NAME VALUE | get NAME [COUNT] | error add CODE [TIME] | error clear | errors |
// project [NAME] | silent on|off | blinks | sessions | quit. NAME is a memory name (DS1, X001,
// TXT1...) or a Modbus address (coil:N, reg:N).
using System.Globalization;
using System.Net;
using PlcDevice;

var opt = new Dictionary<string, string> { ["--bind"] = "0.0.0.0", ["--udp"] = "25425", ["--ble"] = "25426", ["--sample"] = null };
for (int i = 0; i + 1 < args.Length; i += 2)
{
	opt[args[i]] = args[i + 1];
}
var device = new Device(opt["--sample"]);
device.Log += Console.WriteLine;
device.Start(IPAddress.Parse(opt["--bind"]), int.Parse(opt["--udp"]), int.Parse(opt["--ble"]));

string line;
while ((line = Console.ReadLine()) != null)
{
	string[] w = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
	try
	{
		switch (w.Length == 0 ? "" : w[0].ToLowerInvariant())
		{
			case "":
				break;
			case "set":
				device.Set(w[1], w[2]);
				Console.WriteLine(w[1] + " = " + device.Get(w[1], w[1].StartsWith("TXT", StringComparison.OrdinalIgnoreCase) ? w[2].Trim('"').Length : 1));
				break;
			case "get":
				Console.WriteLine(w[1] + " = " + device.Get(w[1], w.Length > 2 ? int.Parse(w[2]) : 1));
				break;
			case "error" when w[1] == "add":
				string[] e = w[2].Split(' ', 2);
				device.AddError(ushort.Parse(e[0]), e.Length > 1 ? DateTime.Parse(e[1], CultureInfo.InvariantCulture) : DateTime.Now);
				goto case "errors";
			case "error" when w[1] == "clear":
				device.ClearErrors();
				goto case "errors";
			case "errors":
				Console.WriteLine($"{device.Errors.Count} error(s)");
				foreach (var (code, time) in device.Errors)
				{
					Console.WriteLine($"  {code:000} {time:yyyy-MM-dd HH:mm:ss}");
				}
				break;
			case "project":
				device.ChangeProject(w.Length > 1 ? line.Trim()[8..].Trim() : null);
				break;
			case "silent":
				device.Silent = w[1] == "on";
				Console.WriteLine("silent " + (device.Silent ? "on" : "off"));
				break;
			case "blinks":
				Console.WriteLine("blinks " + device.BlinkCount);
				break;
			case "sessions":
				Console.WriteLine("sessions " + device.SessionCount);
				break;
			case "quit":
				device.Stop();
				return;
			default:
				Console.WriteLine("commands: set NAME VALUE, get NAME [COUNT], error add CODE [TIME], error clear, errors, project [NAME], silent on|off, blinks, sessions, quit");
				break;
		}
	}
	catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is IndexOutOfRangeException || ex is OverflowException)
	{
		Console.WriteLine("error: " + ex.Message);
	}
}
// No console input (run in the background): keep serving until killed.
Thread.Sleep(Timeout.Infinite);
