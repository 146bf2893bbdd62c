/*
 * Wraps the Plugin.BLE Bluetooth LE adapter, taken from CrossBluetoothLE.Current when constructed.
 */
using Plugin.BLE.Abstractions.Contracts;

namespace RemotePLC.Models
{
    class BLEState
    {
        public IBluetoothLE Ble { get; set; }

        public BLEState()
        {
            Ble = Plugin.BLE.CrossBluetoothLE.Current;
        }
    }
}
