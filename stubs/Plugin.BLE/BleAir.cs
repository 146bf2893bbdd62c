// Stand-in for the phone's Bluetooth LE radio behind Plugin.BLE: the "air" is TCP on loopback.
//
// Wire: the device (the PLC stand-in's BLE side) listens on BleAir.Endpoint and accepts any
// number of connections. Every message both ways is a frame: 2-byte little-endian length, then
// that many payload bytes. On accept the device first sends one advertisement frame, UTF-8 text
// of 4 lines separated by "\n": name, MAC (e.g. "52:45:4D:69:4F:53"), service UUID,
// characteristic UUID. Then each frame to the device is one characteristic write, and each frame
// from the device is one notification of that characteristic.
// A scan connects, reads the advertisement, closes, and repeats every second while scanning; a
// connect keeps the connection until DisconnectDeviceAsync or until either side closes it.
//
// Settings: REMOTEPLC_BLE_ENDPOINT = "host:port" (default 127.0.0.1:25426), REMOTEPLC_BLE_STATE =
// On/Off (default On); BleAir.Endpoint and BleAir.RadioOn override them when set.
using System.Net.Sockets;
using System.Text;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.StandIn
{
	public static class BleAir
	{
		static string endpoint;
		static bool? radioOn;

		public static string Endpoint
		{
			get => endpoint ?? Environment.GetEnvironmentVariable("REMOTEPLC_BLE_ENDPOINT") ?? "127.0.0.1:25426";
			set => endpoint = value;
		}

		public static bool RadioOn
		{
			get => radioOn ?? !string.Equals(Environment.GetEnvironmentVariable("REMOTEPLC_BLE_STATE"), "Off", StringComparison.OrdinalIgnoreCase);
			set => radioOn = value;
		}

		internal static async Task<(TcpClient, string[])> Open(string where, CancellationToken ct)
		{
			if (!RadioOn)
				throw new InvalidOperationException("Bluetooth is off");
			int colon = where.LastIndexOf(':');
			var tcp = new TcpClient();
			try
			{
				await tcp.ConnectAsync(where[..colon], int.Parse(where[(colon + 1)..]), ct);
				var ad = Encoding.UTF8.GetString(await ReadFrame(tcp.GetStream(), ct)).Split('\n');
				return (tcp, ad.Select(l => l.Trim()).ToArray());
			}
			catch
			{
				tcp.Dispose();
				throw;
			}
		}

		internal static async Task<byte[]> ReadFrame(Stream s, CancellationToken ct)
		{
			var head = new byte[2];
			await s.ReadExactlyAsync(head, ct);
			var data = new byte[head[0] | head[1] << 8];
			await s.ReadExactlyAsync(data, ct);
			return data;
		}

		internal static Task WriteFrame(Stream s, byte[] data, CancellationToken ct)
		{
			var frame = new byte[data.Length + 2];
			frame[0] = (byte)data.Length;
			frame[1] = (byte)(data.Length >> 8);
			data.CopyTo(frame, 2);
			return s.WriteAsync(frame, ct).AsTask();
		}
	}

	class BluetoothLE : IBluetoothLE
	{
		/// <summary>
		/// Only On or Off comes from BleAir.RadioOn here, never the Unknown, Unavailable,
		/// Unauthorized or turning states that Plugin.BLE can report.
		/// </summary>
		public BluetoothState State => BleAir.RadioOn ? BluetoothState.On : BluetoothState.Off;
		public IAdapter Adapter { get; } = new Adapter();
	}

	class Adapter : IAdapter
	{
		readonly Dictionary<string, Device> known = new();
		readonly List<IDevice> connected = new();
		CancellationTokenSource scan;

		/// <summary>
		/// The scan never reads this setting in this stub, whereas Plugin.BLE hands ScanMode to the
		/// platform scanner.
		/// </summary>
		public ScanMode ScanMode { get; set; }
		public bool IsScanning { get; private set; }
		public IReadOnlyList<IDevice> ConnectedDevices { get { lock (connected) return connected.ToList(); } }
		public event EventHandler<DeviceEventArgs> DeviceDiscovered;
		public event EventHandler<DeviceEventArgs> DeviceConnected;
		public event EventHandler<DeviceEventArgs> DeviceDisconnected;
		public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;

		public Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
		{
			scan?.Cancel();
			scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			IsScanning = true;
			return Scan(scan);
		}

		async Task Scan(CancellationTokenSource run)
		{
			// Like the real package, a scan ends by itself after 10 s.
			run.CancelAfter(10000);
			while (!run.IsCancellationRequested)
			{
				string where = BleAir.Endpoint;
				try
				{
					using var probe = CancellationTokenSource.CreateLinkedTokenSource(run.Token);
					probe.CancelAfter(2000);
					var (tcp, ad) = await BleAir.Open(where, probe.Token);
					tcp.Dispose();
					Device device;
					lock (known)
					{
						if (!known.TryGetValue(ad[1], out device))
							known[ad[1]] = device = new Device(ad[1]);
					}
					device.Advertise(where, ad);
					if (!run.IsCancellationRequested)
						DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
				}
				catch (Exception)
				{
				}
				try
				{
					await Task.Delay(1000, run.Token);
				}
				catch (OperationCanceledException)
				{
				}
			}
			if (scan == run)
				IsScanning = false;
		}

		public Task StopScanningForDevicesAsync()
		{
			scan?.Cancel();
			IsScanning = false;
			return Task.CompletedTask;
		}

		public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
		{
			var d = (Device)device;
			if (d.State != DeviceState.Disconnected)
				return;
			d.State = DeviceState.Connecting;
			TcpClient tcp;
			try
			{
				string[] ad;
				(tcp, ad) = await BleAir.Open(d.Endpoint, cancellationToken);
				d.Advertise(d.Endpoint, ad);
			}
			catch
			{
				d.State = DeviceState.Disconnected;
				throw;
			}
			var ch = d.Connect(tcp);
			lock (connected) connected.Add(d);
			DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = d });
			_ = Listen(d, tcp, ch);
		}

		async Task Listen(Device d, TcpClient tcp, Characteristic ch)
		{
			string error = "The connection was closed by the device";
			try
			{
				while (true)
					ch.Notify(await BleAir.ReadFrame(tcp.GetStream(), default));
			}
			catch (Exception ex)
			{
				if (ex is not EndOfStreamException)
					error = ex.Message;
			}
			if (d.Drop(tcp))
			{
				lock (connected) connected.Remove(d);
				DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = d, ErrorMessage = error });
			}
		}

		public Task DisconnectDeviceAsync(IDevice device)
		{
			var d = (Device)device;
			if (d.Drop(d.Link))
			{
				lock (connected) connected.Remove(d);
				DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = d });
			}
			return Task.CompletedTask;
		}
	}

	class Device : IDevice
	{
		Service service;

		/// <summary>
		/// NativeDevice is the advertised MAC string in this stub, not a platform device object as
		/// in Plugin.BLE.
		/// </summary>
		public Device(string mac) { NativeDevice = mac; }

		public string Name { get; private set; }
		public object NativeDevice { get; }
		public DeviceState State { get; set; }
		public IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; private set; }
		public string Endpoint { get; private set; }
		public TcpClient Link { get; private set; }
		Guid serviceId, characteristicId;

		public void Advertise(string where, string[] ad)
		{
			Endpoint = where;
			Name = ad[0];
			serviceId = Guid.Parse(ad[2]);
			characteristicId = Guid.Parse(ad[3]);
			AdvertisementRecords = new[] { new AdvertisementRecord(Convert.FromHexString(serviceId.ToString("N"))) };
		}

		public Characteristic Connect(TcpClient tcp)
		{
			Link = tcp;
			var ch = new Characteristic(characteristicId, tcp.GetStream());
			service = new Service(serviceId, ch);
			State = DeviceState.Connected;
			return ch;
		}

		/// <summary>Closes the given connection if it is still the current one; true if it was.</summary>
		public bool Drop(TcpClient tcp)
		{
			lock (this)
			{
				if (tcp == null || Link != tcp)
					return false;
				Link = null;
				State = DeviceState.Disconnected;
			}
			tcp.Dispose();
			return true;
		}

		/// <summary>
		/// The requested MTU comes back unchanged here, with no negotiation, unlike Plugin.BLE,
		/// where the platform may grant a different size.
		/// </summary>
		public Task<int> RequestMtuAsync(int requestValue) => Task.FromResult(requestValue);

		public bool UpdateConnectionInterval(ConnectionInterval interval) => true;

		public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
			=> Task.FromResult<IReadOnlyList<IService>>(service == null ? Array.Empty<IService>() : new[] { service });

		public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
			=> Task.FromResult<IService>(service?.Id == id ? service : null);
	}

	class Service : IService
	{
		readonly ICharacteristic characteristic;

		public Service(Guid id, ICharacteristic characteristic)
		{
			Id = id;
			this.characteristic = characteristic;
		}

		public Guid Id { get; }

		public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
			=> Task.FromResult<IReadOnlyList<ICharacteristic>>(new[] { characteristic });
	}

	class Characteristic : ICharacteristic
	{
		readonly Stream stream;
		bool notifying;

		public Characteristic(Guid id, Stream stream)
		{
			Uuid = id.ToString();
			this.stream = stream;
		}

		public string Uuid { get; }
		public byte[] Value { get; private set; }
		public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

		public void Notify(byte[] data)
		{
			Value = data;
			if (notifying)
				ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
		}

		public async Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			await BleAir.WriteFrame(stream, data, cancellationToken);
			return 0;
		}

		public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
		{
			// Only a local flag is set, and no descriptor write reaches the device, unlike
			// Plugin.BLE, which enables notifications on the peripheral.
			notifying = true;
			return Task.CompletedTask;
		}

		public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
		{
			notifying = false;
			return Task.CompletedTask;
		}
	}
}
