using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;

using System;
using System.Collections.ObjectModel;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;
#if ANDROID
using Android.App;
using Android.OS;
using Android.Bluetooth;
#endif

namespace LED_HAT_V5_android_V1.Controller
{
    /// <summary>
    /// Each instance takes the shared Plugin.BLE adapter; each scan takes its DeviceDiscovered
    /// handler off that adapter again when it ends.
    /// </summary>
    internal class BleConnector
    {
        public IAdapter adapter = CrossBluetoothLE.Current.Adapter;


        /// <summary>
        /// Each call adds a DeviceDiscovered handler for its own list and removes it when the scan
        /// ends, so later scans do not fill lists returned by earlier calls.
        /// </summary>
        public async Task<ObservableCollection<IDevice>> DiscoverDevices(IAdapter adapter, string[] addresses)
        {
            var devices = new ObservableCollection<IDevice>();
             ScanFilterOptions scanFilterOptions = new ScanFilterOptions();
            scanFilterOptions.DeviceAddresses = addresses;
            EventHandler<DeviceEventArgs> found = (s, a) =>
            {
                devices.Add(a.Device);
            };
            adapter.DeviceDiscovered += found;
            await adapter.StartScanningForDevicesAsync(scanFilterOptions);
            adapter.DeviceDiscovered -= found;
            return devices;
        }
        public async Task<ObservableCollection<IDevice>> DiscoverDevices(IAdapter adapter)
        {
            var devices=new ObservableCollection<IDevice>();
            // ScanTimeout is in milliseconds. It is set on the shared adapter, so later scans
            // without their own timeout keep this value.
            adapter.ScanTimeout = 1000; //1 second discovery time
            EventHandler<DeviceEventArgs> found = (s, a) =>
            {
                devices.Add(a.Device);
            };
            adapter.DeviceDiscovered += found;
        
            await adapter.StartScanningForDevicesAsync();
            adapter.DeviceDiscovered -= found;
            return devices;
        }
        public async Task<ObservableCollection<IDevice>> DiscoverDevices(IAdapter adapter, int scanTimeOut)
        {
            var devices = new ObservableCollection<IDevice>();
            adapter.ScanTimeout = scanTimeOut;
            EventHandler<DeviceEventArgs> found = (s, a) =>
            {
                devices.Add(a.Device);
            };
            adapter.DeviceDiscovered += found;

            await adapter.StartScanningForDevicesAsync();
            adapter.DeviceDiscovered -= found;
            return devices;
        }


        public async Task<ObservableCollection<IDevice>> DiscoverDevices(IAdapter adapter, int scanTimeOut, string Mac)
        {
            var devices = new ObservableCollection<IDevice>();
            ScanFilterOptions scanFilterOptions = new ScanFilterOptions();
            // The filter comes from the saved "deviceMac" preference, not from the Mac argument.
            // When nothing is saved it filters on "none".
            scanFilterOptions.DeviceAddresses = new string[] { Preferences.Get("deviceMac","none")};
            adapter.ScanTimeout = scanTimeOut;
            EventHandler<DeviceEventArgs> found = (s, a) =>
            {
                devices.Add(a.Device);
            };
            adapter.DeviceDiscovered += found;

            await adapter.StartScanningForDevicesAsync(scanFilterOptions);
            adapter.DeviceDiscovered -= found;
            return devices;
        }


        /// <summary>
        /// Reflection reads the Address property of the native device. This throws if the native
        /// type has no Address property.
        /// </summary>
        public string GetMac(IDevice device)
        {
            var nativeDevice = device.NativeDevice;
            var prop = nativeDevice.GetType().GetProperty("Address");
            string address = (string)prop.GetValue(nativeDevice, null);
            return address;
          
        }


        /// <summary>
        /// Any connection failure is reported as false, and the exception is dropped.
        /// </summary>
        public async Task<bool> ConnectToDevice(IAdapter adapter, IDevice device) {

            try
            {
                await adapter.ConnectToDeviceAsync(device);
                return true;
            }
            catch {
                return false;
            }
        }

        public ObservableCollection<IDevice> GetConnectedDevices() {
            // Returns null, not an empty collection, when no device is connected.
            if (adapter.ConnectedDevices.Count < 1)
            {
                return null;
            }
            ObservableCollection<IDevice> values = new ObservableCollection<IDevice>();
            foreach (var device in adapter.ConnectedDevices)
            {
                values.Add(device);
            }
            return values;
        }
    }
}
