using LED_HAT_V5_android_V1.Controller;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

#if ANDROID
using Android.Bluetooth;
using Android.Runtime;
#endif

namespace LED_HAT_V5_android_V1;

public partial class ConnectionPage : ContentPage
{
    private ObservableCollection<IDevice> devices = new ObservableCollection<IDevice>();
    
    private List<DiscoverDeviceVM> link = new List<DiscoverDeviceVM>();
    private List<DiscoverDeviceVM> connectedDevices = new List<DiscoverDeviceVM>();


    public ConnectionPage()
    {
        InitializeComponent();
    }
    protected override void OnAppearing()
    {
        TranslateScanPage();
        base.OnAppearing();
    }
    /// <summary>
    /// Unnamed devices are left out, so devices that advertise no name never appear in the list.
    /// </summary>
    private List<DiscoverDeviceVM> deviceVM(ObservableCollection<IDevice> devices) {
        BleConnector bleConnector = new BleConnector();
        List <DiscoverDeviceVM> deviceVMs = new List<DiscoverDeviceVM>();
        foreach (var device in devices)
        {
            if (device.Name != null)
            {
                deviceVMs.Add(new DiscoverDeviceVM() { Name = device.Name, Mac = bleConnector.GetMac(device), device = device });
            }
            
        }
        return deviceVMs;
    }

    private async void btnScan_Clicked(object sender, EventArgs e)
    {

        activeIndicator.IsRunning= true;
        activeIndicator.IsVisible= true;
        listView.IsVisible = false;
        BleConnector ble = new BleConnector();
        // Scans for 5000 ms. The list is built only after the scan finishes, so devices found
        // during the scan are not shown live.
        devices = await ble.DiscoverDevices(ble.adapter, 5000);
        listView.ItemsSource = deviceVM(devices);

        activeIndicator.IsRunning = false;
        activeIndicator.IsVisible=false;
        listView.IsVisible = true;

    }

    private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        
           
    }

    private async void listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {

        // Clearing the selection raises ItemSelected again with a null item. That call hits the
        // catch through device.device. Clearing also lets the same row be picked again.
        listView.SelectedItem = null;

        BleConnector bleConnector = new BleConnector();
        DiscoverDeviceVM device = e.SelectedItem as DiscoverDeviceVM;
        
        try
        {
            // The address and name are saved only after the connection succeeds, so a failed
            // connection keeps the previous saved device.
            await bleConnector.adapter.ConnectToDeviceAsync(device.device);
            MainPage main = new MainPage();
            main.connectedDevice=device.device;
            Preferences.Set("deviceMac", bleConnector.GetMac(device.device));
            Preferences.Set("deviceName", device.device.Name);

            await Navigation.PushAsync(main, true);
        }
        catch
        {

        }
        
    }
    private void TranslateScanPage() {

        Localization localization = new Localization();
        conPage.Title = localization.translate("cp_titile");
        btnScan.Text=localization.translate("cp_btn");
    }
    
}



internal class DiscoverDeviceVM {

    public string Name { get; set; }

    public string Mac {  get; set; }

    public IDevice device { get; set; }
}
