/*
 * Defines result codes and an adapter contract: connect or disconnect a device, then send bytes
 * with WriteAsync and take the reply from Read.
 */
namespace BLE.Interface
{
	public enum ErrorCodes
	{
		Success,
		CharacteristicNotFound,
		InvalidInputParameter,
		DataLengthExceeded,
		NoResponse
	}

	/// <summary>
	/// A serial-style link over one BLE characteristic.
	/// </summary>
	public interface IBLESPPAdapter
	{
		Task<bool> ConnectAsync(Plugin.BLE.Abstractions.Contracts.IDevice device);
		Task<bool> DisconnectAsync(Plugin.BLE.Abstractions.Contracts.IDevice device);
		Task<bool> WriteAsync(byte[] dataToSend);
		Task<byte[]> Read();
	}
}
