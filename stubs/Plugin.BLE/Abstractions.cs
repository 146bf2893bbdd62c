// Stand-in for the Plugin.BLE package (3.x API): the types and members the app calls.
// The work is done over a loopback TCP "air" in BleAir.cs.
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
	public static class CrossBluetoothLE
	{
		public static IBluetoothLE Current { get; } = new StandIn.BluetoothLE();
	}
}

namespace Plugin.BLE.Abstractions
{
	public enum DeviceState { Disconnected, Connecting, Connected }

	public enum ConnectionInterval { Normal }

	public enum ConnectionParameterSet { None }

	public struct ConnectParameters
	{
		/// <summary>
		/// Both arguments are dropped in this stub, unlike Plugin.BLE, whose ConnectParameters
		/// keeps them as AutoConnect and ForceBleTransport.
		/// </summary>
		public ConnectParameters(bool autoConnect, bool forceBleTransport, ConnectionParameterSet connectionParameterSet = ConnectionParameterSet.None) { }
	}

	public class AdvertisementRecord
	{
		/// <summary>
		/// Unlike Plugin.BLE's AdvertisementRecord, this one has no record Type, only Data.
		/// </summary>
		public AdvertisementRecord(byte[] data) { Data = data; }
		public byte[] Data { get; }
	}
}

namespace Plugin.BLE.Abstractions.EventArgs
{
	public class DeviceEventArgs : System.EventArgs
	{
		public IDevice Device { get; set; }
	}

	public class DeviceErrorEventArgs : DeviceEventArgs
	{
		public string ErrorMessage { get; set; }
	}

	public class CharacteristicUpdatedEventArgs : System.EventArgs
	{
		public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) { Characteristic = characteristic; }
		public ICharacteristic Characteristic { get; }
	}
}

namespace Plugin.BLE.Abstractions.Contracts
{
	public enum BluetoothState { On, Off }

	public enum ScanMode { LowLatency }

	public interface IBluetoothLE
	{
		BluetoothState State { get; }
		IAdapter Adapter { get; }
	}

	public interface IAdapter
	{
		ScanMode ScanMode { get; set; }
		bool IsScanning { get; }
		IReadOnlyList<IDevice> ConnectedDevices { get; }
		event EventHandler<DeviceEventArgs> DeviceDiscovered;
		event EventHandler<DeviceEventArgs> DeviceConnected;
		event EventHandler<DeviceEventArgs> DeviceDisconnected;
		event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
		Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);
		Task StopScanningForDevicesAsync();
		Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
		Task DisconnectDeviceAsync(IDevice device);
	}

	public interface IDevice
	{
		string Name { get; }
		object NativeDevice { get; }
		DeviceState State { get; }
		IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
		Task<int> RequestMtuAsync(int requestValue);
		bool UpdateConnectionInterval(ConnectionInterval interval);
		Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
		Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
	}

	public interface IService
	{
		Guid Id { get; }
		Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync();
	}

	public interface ICharacteristic
	{
		string Uuid { get; }
		byte[] Value { get; }
		event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
		Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
		Task StartUpdatesAsync(CancellationToken cancellationToken = default);
		Task StopUpdatesAsync(CancellationToken cancellationToken = default);
	}
}
