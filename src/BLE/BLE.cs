/*
 * Wraps a Plugin.BLE adapter as a serial-like link to one device. StartScan must run first because
 * it sets Adapter. ConnectAsync then finds the service and characteristic by UUID and subscribes
 * to notifications; WriteAsync sends one packet and Read polls for the reply. Notifications land
 * in GetNotifiedData, which Read takes and clears, so only the latest unread one is kept. The
 * connection events set isConnected and cancel cts, which gate and abort writes; DisconnectAsync
 * removes those event hookups.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BLE.Interface;
using Plugin.BLE.Abstractions.Contracts;
using RemotePLC.Utilities;

namespace BLE
{
	public static class BLEParams
	{
		public static int SPP_MTU_SIZE = 517;
		public static string ServiceUUID = "435ba6a2-5658-4a5a-a09b-89f39e022d3b";
		public static string CharacteristicUUID = "90b6713b-26ec-4a08-bf4f-0d0668fc3bde";
		/// <summary>
		/// Payload limit per write is the MTU minus the three-byte ATT write header: 517 - 3 = 514
		/// bytes.
		/// </summary>
		public static int ByteToSend => SPP_MTU_SIZE - 3;
	}
	public class BLESPPAdapter :  IBLESPPAdapter
	{
		public byte[] GetNotifiedData { get; private set; }
		public int WriteLength { get; private set; }
		public int RetryCount { get { return 3; } }
		public int TimeoutInMsec { get { return 100; } }
		/// <summary>
		/// Holds the error of the last WriteAsync or Read. Both overwrite it, but WriteAsync leaves
		/// it untouched when it returns early because the link is down.
		/// </summary>
		public ErrorCodes GetWriteReadAsyncError { get; private set; }

		/// <summary>
		/// Replaced by each ConnectAsync, because a cancelled source stays cancelled; the
		/// disconnect and loss events cancel it.
		/// </summary>
		CancellationTokenSource cts = new();
		public IAdapter Adapter;
		ICharacteristic Characteristic;
		bool isConnected = false;
		ConnectionInterval connectionInterval;
		public BLESPPAdapter() { }

		/// <summary>
		/// Logging is posted to the main thread. Cancelling cts stops a write waiting on that
		/// token, and WriteAsync's catch turns any resulting exception into NoResponse.
		/// </summary>
		void Adapter_DeviceConnectionLost(object? sender, Plugin.BLE.Abstractions.EventArgs.DeviceErrorEventArgs e)
		{
			isConnected = false;
			cts.Cancel();
			MainThread.BeginInvokeOnMainThread(() =>
			{
				ErrorLogging.LogError(e.ErrorMessage, "Connection Lost");
			});
		}
		void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
		{
			isConnected = false;
			cts.Cancel();
		}
		void Adapter_DeviceConnected(object? sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
		{
			try
			{
				isConnected = true;
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError("BLESPPAdapter::Adapter_DeviceConnected failed. " + ex.Message, "");
			}
		}

		public bool IsScanning => Adapter.IsScanning;
		public event EventHandler<Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs> DeviceDiscovered;
		// Passes the platform adapter's discoveries on, on the main thread, to whoever listens now,
		// so StopScan can detach it.
		void OnDeviceDiscovered(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e) =>
			MainThread.BeginInvokeOnMainThread(() => DeviceDiscovered?.Invoke(sender, e));
		public void StartScan()
		{
			if (Adapter != null)
				Adapter = null;
			// The adapter is fetched again on each scan and kept for ConnectAsync and
			// DisconnectAsync, which have no other way to get it.
			Adapter = CrossBluetoothLE.Current.Adapter;
			Adapter.ScanMode = ScanMode.LowLatency;
			Adapter.DeviceDiscovered += OnDeviceDiscovered;
			// Not awaited, so StartScan returns while scanning goes on.
			Adapter.StartScanningForDevicesAsync();
		}
		public void StopScan()
		{
			try
			{
				if (Adapter != null)
				{
					Adapter.DeviceDiscovered -= OnDeviceDiscovered;
					Adapter.StopScanningForDevicesAsync();
				}
			}
			catch { }
		}

		public ConnectionInterval UpdateConnectionInterval	{ set	{ connectionInterval = value; } }

		public async Task<bool> ConnectAsync(Plugin.BLE.Abstractions.Contracts.IDevice device)
		{
			try
			{
				cts = new();
				// The handlers are added on every call and removed only in DisconnectAsync.
				Adapter.DeviceConnected += Adapter_DeviceConnected;
				Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
				Adapter.DeviceConnectionLost += Adapter_DeviceConnectionLost;
				IReadOnlyList<IService> services = null;

				ConnectParameters connectParameters = new ConnectParameters(autoConnect: true, forceBleTransport: false, ConnectionParameterSet.None);

				// The connect attempt has 3 seconds of its own; cts is kept for WriteAsync until
				// the link drops.
				await this.Adapter.ConnectToDeviceAsync(device, connectParameters, new CancellationTokenSource(3000).Token);
				// The first connected device is compared by name to the requested one; a different
				// name falls through to return false.
				if (this.Adapter.ConnectedDevices[0].Name == device.Name)
				{
					await device.RequestMtuAsync(BLEParams.SPP_MTU_SIZE);
					device.UpdateConnectionInterval(connectionInterval);
					services = await device.GetServicesAsync();
					foreach (IService ser in services)
					{
						// Guid.ToString yields lowercase hyphenated text, so this ordinal compare
						// matches only while ServiceUUID keeps that form.
						if (ser.Id.ToString() == BLEParams.ServiceUUID)
						{
							IService service = await device.GetServiceAsync(Guid.Parse(ser.Id.ToString()));
							var characteristics = await service.GetCharacteristicsAsync();
							for (int cIndex = 0; cIndex < characteristics.Count; cIndex++)
							{
								if (characteristics[cIndex].Uuid == BLEParams.CharacteristicUUID)
								{
									Characteristic = characteristics[cIndex];
									Characteristic.ValueUpdated += Characteristic_ValueUpdated;
									// The handler is attached before notifications start, so the
									// first notification already reaches GetNotifiedData.
									await Characteristic.StartUpdatesAsync();
									return true;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError("BLESPPAdapter: ConnectAsync failed :" + ex.Message +" Failed to connect to the BLE device", "");
			}
			return false;
		}
		/// <summary>
		/// Returns false for a null device; notifications are stopped only while the device still
		/// reports Connected and a characteristic was found.
		/// </summary>
		public async Task<bool> DisconnectAsync(Plugin.BLE.Abstractions.Contracts.IDevice device)
		{
			try
			{
				if (device == null) { return false; }

				if (device.State == Plugin.BLE.Abstractions.DeviceState.Connected && Characteristic != null)
				{
					await Characteristic.StopUpdatesAsync();
				}

				await Adapter.DisconnectDeviceAsync(device);
				Adapter.DeviceConnected -= Adapter_DeviceConnected;
				Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
				Adapter.DeviceConnectionLost -= Adapter_DeviceConnectionLost;
				return true;
			}
			catch (Exception ex)
			{
				ErrorLogging.LogError("BLESPPAdapter::DisconnectAsync failed. " + ex.Message, "Failed to disconnect from the BLE device");
				return false;
			}
		}

		private void Characteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
		{
			try
			{
				// A newer notification overwrites one that Read has not yet taken.
				if (e.Characteristic.Value != null)
				{
					GetNotifiedData = e.Characteristic.Value;
				}
			}
			catch
			{
			}
		}
		
		public async Task<bool> WriteAsync(byte[] dataToSend)
		{
			try
			{
				// The checks run in this order, so the first failing one sets the error code. A
				// nonzero result from the characteristic write returns false with the code still
				// Success.
				if (!isConnected)
					return false;
				GetWriteReadAsyncError = ErrorCodes.Success;
				if (Characteristic == null)
				{
					GetWriteReadAsyncError = ErrorCodes.CharacteristicNotFound;
					return false;
				}
				else if (dataToSend == null)
				{
					GetWriteReadAsyncError = ErrorCodes.InvalidInputParameter;
					return false;
				}
				else if (dataToSend.Length > BLEParams.ByteToSend)
				{
					GetWriteReadAsyncError = ErrorCodes.DataLengthExceeded;
					return false;
				}
				if (await Characteristic.WriteAsync(dataToSend, cts.Token) != 0)
					return false;
				return true;
			}
			catch (Exception ex)
			{
				GetWriteReadAsyncError = ErrorCodes.NoResponse;
				ErrorLogging.LogError("BLESPPAdapter::WriteAsync failed. " + ex.Message, "");
			}
			return false;
		}

		public async Task<byte[]> Read()
		{
			if (!isConnected)
				return null;
			byte[] resp = null;
			try
			{
				// Runs up to RetryCount + 1 = 4 rounds of 100 ms, polled every 10 ms, so about 400
				// ms pass before NoResponse is set and null returned.
				for (int RetryIdx = 0; RetryIdx < RetryCount + 1; RetryIdx++)
				{
					for (int delay = 0; delay < TimeoutInMsec;)
					{
						if (GetNotifiedData != null)
						{
							resp = GetNotifiedData;
							GetNotifiedData = null; //clear GetNotifiedData to get next Notification response
							break;
						}
						delay += 10;
						await Task.Delay(10);
					}

					if (resp != null)
					{
						break;
					}
				}

				if (resp == null)
				{
					GetWriteReadAsyncError = ErrorCodes.NoResponse;
				}
			}
			catch (Exception)
			{
				GetWriteReadAsyncError = ErrorCodes.NoResponse;
			}


			return resp;
		}
	}

	#region DataSend
	namespace Models
	{
		/// <summary>
		/// Holds the shared CrossBluetoothLE instance taken at construction.
		/// </summary>
		public class DataSendModel 
		{
			public DataSendModel()
			{
				Ble = CrossBluetoothLE.Current;
			}
			public IBluetoothLE Ble { get; set; }
		}
	}

	#endregion

}

namespace BLE.Interface
{
	/// <summary>
	/// Device event arguments that also carry the device state and an error text.
	/// </summary>
	public class UpdateEventArgs : DeviceEventArgs
	{
		public Plugin.BLE.Abstractions.DeviceState DeviceState;
		public string sErrorString;
	}
}
