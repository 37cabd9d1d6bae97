// Stand-in for the phone's Bluetooth radio and the LED hats in range (no radio here).
// Devices in range come from BLE_DEVICES: "name=address" pairs split by ';', an empty name for a
// device that advertises none. Each device is an LED hat with service ffe0 and characteristic ffe1.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE;

class Radio : IAdapter
{
	readonly Dictionary<string, LedHat> seen = new();

	public event EventHandler<DeviceEventArgs> DeviceDiscovered;
	public int ScanTimeout { get; set; } = 10000;

	public IReadOnlyList<IDevice> ConnectedDevices
	{
		get { lock (seen) return seen.Values.Where(hat => hat.Connected).ToList<IDevice>(); }
	}

	List<LedHat> InRange()
	{
		var hats = new List<LedHat>();
		foreach (var pair in (Environment.GetEnvironmentVariable("BLE_DEVICES") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
		{
			var parts = pair.Split('=');
			if (parts.Length != 2)
				continue;
			lock (seen)
			{
				if (!seen.TryGetValue(parts[1], out var hat))
					seen[parts[1]] = hat = new LedHat(parts[0] == "" ? null : parts[0], parts[1]);
				hats.Add(hat);
			}
		}
		return hats;
	}

	public Task StartScanningForDevicesAsync() => Scan(null);

	public Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions) => Scan(scanFilterOptions.DeviceAddresses);

	async Task Scan(string[] addresses)
	{
		foreach (var hat in InRange())
			if (addresses == null || addresses.Contains(hat.Address))
				DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = hat });
		await Task.Delay(ScanTimeout);
	}

	public Task ConnectToDeviceAsync(IDevice device)
	{
		if (!InRange().Contains(device))
			throw new DeviceConnectionException("Device is not in range");
		((LedHat)device).Connected = true;
		return Task.CompletedTask;
	}

	public Task DisconnectDeviceAsync(IDevice device)
	{
		((LedHat)device).Connected = false;
		return Task.CompletedTask;
	}
}

// The hat: one device with one service and one characteristic, all three this object.
// It takes the frame A0 E0 0A 0E duty code sec min hrs 0D 0A: code 0x21 starts a run, 0x22 ends it.
// While a run lasts and updates are on, it notifies [0x11, seconds left low, high] once a second.
class LedHat(string name, string address) : IDevice, IService, ICharacteristic
{
	static readonly Guid ServiceId = Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb");
	static readonly Guid CharacteristicId = Guid.Parse("0000ffe1-0000-1000-8000-00805f9b34fb");

	Timer run;
	int left;
	bool updating;

	public string Name => name;
	public string Address => address;
	public object NativeDevice { get; } = new AndroidDevice(address);
	public byte[] Value { get; private set; }
	public bool Connected { get; set; }
	public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

	public Task<IService> GetServiceAsync(Guid id)
	{
		if (!Connected)
			throw new InvalidOperationException("Device is not connected");
		return Task.FromResult<IService>(id == ServiceId ? this : null);
	}

	public Task<ICharacteristic> GetCharacteristicAsync(Guid id) => Task.FromResult<ICharacteristic>(id == CharacteristicId ? this : null);

	public Task StartUpdatesAsync()
	{
		updating = true;
		return Task.CompletedTask;
	}

	// A write goes out over the air after the call returns, as a radio's does: the link must
	// still be up when it lands.
	public async Task WriteAsync(byte[] data)
	{
		await Task.Yield();
		if (!Connected)
			throw new InvalidOperationException("Device is not connected");
		Console.WriteLine($"{name ?? address} got {BitConverter.ToString(data)}");
		if (data.Length == 11 && data[0] == 0xA0 && data[1] == 0xE0 && data[2] == 0x0A && data[3] == 0x0E && data[9] == 0x0D && data[10] == 0x0A)
		{
			lock (this)
			{
				if (data[5] == 0x21 || data[5] == 0x22)
				{
					run?.Dispose();
					run = null;
				}
				if (data[5] == 0x21)
				{
					left = data[8] * 3600 + data[7] * 60 + data[6];
					Timer timer = null;
					timer = run = new Timer(_ => Tick(timer), null, 1000, 1000);
				}
			}
		}
	}

	void Tick(Timer timer)
	{
		lock (this)
		{
			if (timer != run)
				return;
			left = Math.Max(left - 1, 0);
			if (left == 0)
			{
				run.Dispose();
				run = null;
			}
			Value = new byte[] { 0x11, (byte)left, (byte)(left >> 8) };
		}
		if (updating && Connected)
			ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs { Characteristic = this });
	}
}

// The Android device object behind IDevice.NativeDevice; the app reads its Address by reflection.
record AndroidDevice(string Address);
