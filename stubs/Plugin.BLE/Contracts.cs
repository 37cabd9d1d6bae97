// Stand-in for the Plugin.BLE package (not served here): the types and members the app calls.
// Radio.cs beside it stands in for the phone's Bluetooth radio and the LED hats in range.
namespace Plugin.BLE
{
	public static class CrossBluetoothLE
	{
		public static BluetoothLE Current { get; } = new BluetoothLE();
	}

	public class BluetoothLE
	{
		public Abstractions.Contracts.IAdapter Adapter { get; } = new Radio();
	}
}

namespace Plugin.BLE.Abstractions
{
	public class ScanFilterOptions
	{
		public string[] DeviceAddresses { get; set; }
	}
}

namespace Plugin.BLE.Abstractions.Contracts
{
	using Plugin.BLE.Abstractions.EventArgs;

	public interface IAdapter
	{
		event EventHandler<DeviceEventArgs> DeviceDiscovered;
		/// <summary>How long a scan lasts, in milliseconds.</summary>
		int ScanTimeout { get; set; }
		IReadOnlyList<IDevice> ConnectedDevices { get; }
		Task StartScanningForDevicesAsync();
		Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions);
		Task ConnectToDeviceAsync(IDevice device);
		Task DisconnectDeviceAsync(IDevice device);
	}

	public interface IDevice
	{
		string Name { get; }
		object NativeDevice { get; }
		Task<IService> GetServiceAsync(Guid id);
	}

	public interface IService
	{
		Task<ICharacteristic> GetCharacteristicAsync(Guid id);
	}

	public interface ICharacteristic
	{
		event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
		byte[] Value { get; }
		Task StartUpdatesAsync();
		Task WriteAsync(byte[] data);
	}
}

namespace Plugin.BLE.Abstractions.EventArgs
{
	using Plugin.BLE.Abstractions.Contracts;

	public class DeviceEventArgs : System.EventArgs
	{
		public IDevice Device { get; init; }
	}

	public class CharacteristicUpdatedEventArgs : System.EventArgs
	{
		public ICharacteristic Characteristic { get; init; }
	}
}

namespace Plugin.BLE.Abstractions.Exceptions
{
	public class DeviceConnectionException(string message) : Exception(message)
	{
	}
}
