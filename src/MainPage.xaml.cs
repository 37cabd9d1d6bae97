/*
 * Controls a Bluetooth LE device from one page. It connects or reconnects to a device, writes
 * 11-byte start and stop commands to a fixed service characteristic, and turns the device's
 * notifications into a countdown and a progress bar. A one-second dispatcher timer and OnAppearing
 * both check the held connectedDevice against the adapter's connected list to redraw the status
 * labels and enable the start button. The Start and connect buttons keep their state in their own
 * translated labels, so handlers branch on the current text and change it after acting.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System.Collections.ObjectModel;
using Microsoft.Maui.Dispatching;
using LED_HAT_V5_android_V1.Controller;




namespace LED_HAT_V5_android_V1
{
    public partial class MainPage : ContentPage
    {

        /// <summary>
        /// The device this page talks to; it is set after a reconnect. Every status check compares
        /// it with the adapter's connected list.
        /// </summary>
        public IDevice connectedDevice;                     
        private IAdapter adapter = CrossBluetoothLE.Current.Adapter;
        public static int count;
        /// <summary>
        /// A single Settings page, reused on each toolbar tap rather than built again.
        /// </summary>
        Settings settings = new Settings();

        public MainPage()
        {
            InitializeComponent();
            // The timer runs on the application dispatcher and fires ConnectionCheck every second
            // for as long as the page exists, so the status labels follow connects and drops
            // without user action.
            IDispatcherTimer timer = Application.Current.Dispatcher.CreateTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (s, e) =>
            {
                ConnectionCheck();
            };
            timer.Start();

            
            
        }
        byte mode;
        byte timeSec;
        byte timeMin;

        protected override async void OnAppearing()
        {
            TranslatePage();
            TranslateConnectionLabels();
            StartButtonEnabling();

            // Saved values are restored with defaults when no key exists, so a first run shows
            // zero time and a 1% duty.
            aHrsVal.Text = Preferences.Get("hrsTime", "0");
            aMinVal.Text = Preferences.Get("minTime", "0");
            aSecVal.Text = Preferences.Get("secTime", "0");
            aPwm.Text = Preferences.Get("duty", "1%");

            if (connectedDevice != null)
            {
                try
                {


                    // The ffe0 service and ffe1 characteristic are the same pair that SendCommand
                    // writes to, so commands and notifications share one characteristic. Any
                    // lookup or subscribe failure is swallowed by the empty catch.
                    var service = await connectedDevice.GetServiceAsync(Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb"));
                    var characteristic = await service.GetCharacteristicAsync(Guid.Parse("0000ffe1-0000-1000-8000-00805f9b34fb"));

                    if(characteristic != null)
                    {
                        // The handler is taken off before it is attached, so returns from the
                        // Settings page leave one handler and each notification runs once.
                        characteristic.ValueUpdated -= ReceiveFromBle;
                        characteristic.ValueUpdated += ReceiveFromBle;
                        await characteristic.StartUpdatesAsync();
                    }
                }
                catch
                {

                }
            }
            base.OnAppearing();
        }

        private void ReceiveFromBle(object o, CharacteristicUpdatedEventArgs args)
        {
            // The first byte is a message type and the remaining bytes form a little-endian
            // integer. For example, 11-2C-01 gives 0x2C | 0x01 << 8 = 300.
            byte[] bytes = args.Characteristic.Value;
            int value = 0;
            for(int i=1; i < bytes.Length; ++i)
            {
                value |= bytes[i] << (i - 1) * 8;
            }
            Console.WriteLine("Message:" + BitConverter.ToString(bytes) + "VAL = " + value.ToString());
            
            
            // Plugin.BLE raises ValueUpdated off the UI thread, so every control update is posted
            // to the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Only type 0x11, the seconds-left report, is acted on. A value of 0 marks the end
                // of a run and resets the bar, the label and the Start button, and it re-enables
                // the toolbar.
                if (bytes[0] == 0x11)
                {
                    ProgressBarUpdate(value);
                    if(value==0)
                    {
                        proccesBar.Progress = 0;
                        secLeft.Text = "0";
                        startBtn.Text = new Localization().translate("mp_start_btn");
                        toolBarItem.IsEnabled = true;
                    }
                }
                
                
            });
        }

        private void ConnectionCheck()
        {
            // The timer tick runs the redraw on the main thread because it touches labels and
            // colours.
            MainThread.BeginInvokeOnMainThread(() =>
            {

                Localization local = new Localization();

                // The connected branch leaves disconnectBtn's text alone. Only the disconnected
                // branch resets it to the connect label, so a dropped link switches the button
                // back to connecting.
                if (FindConnectedDevice(adapter, connectedDevice))
                {
                    connectStatusLabel.Text = local.translate("mp_p_conn");
                    connectStatusLabel.TextColor = Color.FromHex("#3ebe42");
                    aName.Text = connectedDevice.Name;
                    aName.TextColor = Color.FromHex("#3ebe42");
                    aAddress.Text = GetMac(connectedDevice);
                    aAddress.TextColor = Color.FromHex("#3ebe42");
                }
                else
                {
                    connectStatusLabel.Text = local.translate("mp_n_conn");
                    connectStatusLabel.TextColor = Color.FromHex("#d54040");
                    aName.Text = local.translate("mp_n_conn");
                    aName.TextColor = Color.FromHex("#d54040");
                    aAddress.Text = local.translate("mp_n_conn");
                    aAddress.TextColor = Color.FromHex("#d54040");
                    disconnectBtn.Text = local.translate("cBtn");
                }
                StartButtonEnabling();
            });
        }

        private bool FindConnectedDevice(IAdapter adapter, IDevice device)
        {
           
            // Returns false when the adapter has no connected devices.
            foreach (var con_device in adapter.ConnectedDevices)
            {
                if (con_device.Equals(device))
                {
                    return true;

                }
                
            }
            return false;
        }

        private async void disconnectBtn_Clicked(object sender, EventArgs e)
        {
            // A disconnect ends any run, so the toolbar is made usable again up front.
            toolBarItem.IsEnabled = true;
            var connectedDevices = adapter.ConnectedDevices;

            Localization local = new Localization();
            
            // The button's label decides the action: the disconnect label disconnects and the
            // connect label reconnects to the saved MAC.
            if (disconnectBtn.Text == local.translate("discBtn"))
            {
                foreach (var con_device in connectedDevices)
                {
                    if (con_device == connectedDevice)
                    {
                        try
                        {
                            string startKey = local.translate("mp_start_btn");
                            string stopKey = local.translate("mp_stop_btn");
                            // This has the same frame layout as CompileCommand, with duty 0,
                            // action 0x22 and all time bytes 0, ending in CR LF (13, 10).
                            byte[] Stop_cmd = new byte[] { 0xA0, 0xE0, 10, 14, 0x00, 0x22, 0x00, 00, 00, 13, 10 };

                            // The stop write is awaited before DisconnectDeviceAsync, so it is
                            // sent while the link is still up.
                            await SendCommand(Stop_cmd);
                            if (startBtn.Text == stopKey)
                            {
                                proccesBar.Progress = 0;
                                secLeft.Text = "0";
                                startBtn.Text = startKey;
                            }
                            await adapter.DisconnectDeviceAsync(con_device);

                            disconnectBtn.Text = local.translate("cBtn");

                        }
                        catch
                        {

                        }
                    }
                }
            }
            else if(disconnectBtn.Text == local.translate("cBtn") && Preferences.Get("deviceMac", "none") != "none")
            {
               
                BleConnector connection = new BleConnector();
                ObservableCollection<IDevice> devices = new ObservableCollection<IDevice>();
                try
                {

                    // The button is disabled for the length of the scan so repeated taps cannot
                    // start a second scan. The catch re-enables it if anything throws.
                    disconnectBtn.IsEnabled = false;
                    // DiscoverDevices is given the adapter, 5000 and the saved MAC. Only the first
                    // device returned is connected.
                    devices = await connection.DiscoverDevices(adapter, 5000, Preferences.Get("deviceMac", "none"));
                    if (devices.Count > 0)
                    {
                        await connection.ConnectToDevice(adapter, devices[0]);
                    }
                    disconnectBtn.IsEnabled = true;

                    // If the scan finds nothing, devices[0] throws and the outer catch skips the
                    // button label change.
                    connectedDevice = devices[0];
                    if (connectedDevice != null)
                    {
                        try
                        {
                            var service = await connectedDevice.GetServiceAsync(Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb"));
                            var characteristic = await service.GetCharacteristicAsync(Guid.Parse("0000ffe1-0000-1000-8000-00805f9b34fb"));

                            if (characteristic != null)
                            {
                                // The handler is rebound exactly as in OnAppearing, so a reconnect
                                // ends with one subscription.
                                characteristic.ValueUpdated -= ReceiveFromBle;
                                characteristic.ValueUpdated += ReceiveFromBle;
                                await characteristic.StartUpdatesAsync();
                            }
                        }
                        catch
                        {

                        }
                    }
                    // The label becomes the disconnect label only after connect and subscribe have
                    // been reached without an exception escaping the outer try.
                    disconnectBtn.Text = local.translate("discBtn");
                }
                catch
                {
                    disconnectBtn.IsEnabled = true;
                }
                
            }

        }





        private string GetMac(IDevice device)
        {
            var nativeDevice = device.NativeDevice;
            // Reads a property named Address from the platform device object by reflection. If the
            // native type has no such property, GetProperty returns null and the call throws.
            string macAddress = (string)nativeDevice.GetType().GetProperty("Address").GetValue(nativeDevice, null);

            return macAddress;
        }

        private int TimeCalculate(string minStr, string secStr)
        {
            // A failed parse leaves 0, so "2" and "x" give 120 seconds. For example, "2" and "30"
            // give 150.
            int.TryParse(minStr, out int min);
            int.TryParse(secStr, out int sec);
            
            return min * 60 + sec;
        }

       



        private void startBtn_Clicked(object sender, EventArgs e)
        {
            Localization local = new Localization();
            
            string startKey = local.translate("mp_start_btn");
            string stopKey = local.translate("mp_stop_btn");
            // The command is built before the label flips, so byte 5 reflects the state before the
            // click: 0x21 to start and 0x22 to stop.
            var cmd_byte = CompileCommand();
            // The write is not awaited, so the label change below happens before the write
            // completes.
            SendCommand(cmd_byte);
            if (startBtn.Text == startKey)
            {
                startBtn.Text = stopKey;
                // The toolbar is disabled during a run, which keeps the settings page out of reach
                // until the run stops or reports zero.
                toolBarItem.IsEnabled = false;

            }
            else if (startBtn.Text == stopKey)
            {
                proccesBar.Progress = 0;
                secLeft.Text = "0";
                startBtn.Text = startKey;
                toolBarItem.IsEnabled = true;
            }
            
        }

        private byte[] CompileCommand()
        {
            // The last character, expected to be "%", is dropped: "25%" becomes "25". A failed
            // parse sets the duty byte to 0.
            var duty = aPwm.Text.ToCharArray().SkipLast(1).ToArray();
            int.TryParse(aSecVal.Text, out int sec);
            int.TryParse(aMinVal.Text, out int min);
            int.TryParse(aHrsVal.Text, out int hrs);
            int.TryParse(duty,out int dut);

            byte[] curr_cmd = new byte[11];
            curr_cmd[0] = 0xa0;
            curr_cmd[1] = 0xe0;
            curr_cmd[2] = 0x0a;
            curr_cmd[3] = 0x0e;
            // Each value is cast to byte, which keeps only the low 8 bits. For example, 300
            // seconds becomes 44.
            curr_cmd[4] = (byte)dut;
            // The action is chosen from the literal English or Russian label text. Any other text
            // leaves byte 5 at 0.
            if(startBtn.Text =="Start" || startBtn.Text =="Начать")
            {
                curr_cmd[5] = 0x21;
            }
            else if(startBtn.Text =="Stop" || startBtn.Text == "Стоп")
            {
                curr_cmd[5] = 0x22;
            }
            curr_cmd[6] = (byte)sec;
            curr_cmd[7] = (byte)min;
            curr_cmd[8] = (byte)hrs;
            curr_cmd[9] = 0x0d;
            curr_cmd[10] = 0x0a;

            return curr_cmd;

        }
        
        
        /// <summary>
        /// Start is enabled only while the held device appears in the adapter's connected list.
        /// </summary>
        private void StartButtonEnabling()
        {
            startBtn.IsEnabled = FindConnectedDevice(adapter, connectedDevice);
        }

        /// <summary>
        /// Completes when the write is done, so a caller can wait for it before dropping the link.
        /// Any failure, including a null connectedDevice, is swallowed.
        /// </summary>
        private async Task SendCommand(byte[] cmd)
        {
            try
            {
                // The service and characteristic are looked up again on every send rather than
                // kept from OnAppearing.
                var service = await connectedDevice.GetServiceAsync(Guid.Parse("0000ffe0-0000-1000-8000-00805f9b34fb"));
                var characteristic = await service.GetCharacteristicAsync(Guid.Parse("0000ffe1-0000-1000-8000-00805f9b34fb"));
                await characteristic.WriteAsync(cmd);
            }
            catch
            {

            }

        }

        private void ProgressBarUpdate(int secondsLeft)
        {
            
            float.TryParse(aHrsVal.Text, out float aHr);
            float.TryParse(aMinVal.Text, out float aMin);
            float.TryParse(aSecVal.Text, out float aSec);
            // The total comes from the entered hours, minutes and seconds. With 0 h 5 min 0 s the
            // total is 300, and 120 seconds left gives (300 - 120) / 300 = 0.6.
            float aSumTimeSec = aHr * 3600 + aMin * 60 + aSec;
            proccesBar.Progress = (aSumTimeSec - secondsLeft)/aSumTimeSec;
            secLeft.Text = secondsLeft.ToString();
            
            
        }

        private void AdcBarUpdate(int adcVal)
        {
            double batValue = adcVal * 0.0008058608058608059 * 7.45945945945946;
            // This maps batValue linearly onto 0–1: 14 gives 1.0 and 11.5 gives 0.0. Below 11.5
            // the result is negative and takes the "Debug" branch.
            double batCapacity = 1 - (14 - batValue) / 2.5;
            if (batCapacity<0)
            {
                battBar.Progress = 0.0;
                this.batValue.Text = "Debug";
            }
            else
            {
                battBar.Progress = batCapacity;
                // A capacity of exactly 0.6 or exactly 0.3 matches no branch, so the previous
                // colour stays.
                if (batCapacity > 0.6)
                {
                    battBar.ProgressColor = Color.FromHex("#3ebe42");
                }
                else if (batCapacity < 0.6 && batCapacity > 0.3)
                {
                    battBar.ProgressColor = Color.FromHex("#dbd93b");
                }
                else if (batCapacity < 0.3)
                {
                    battBar.ProgressColor = Color.FromHex("#d54040 ");
                }
                this.batValue.Text = Math.Round(batCapacity * 100).ToString() + "%";
            }
             
        }

        private async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The same Settings instance is pushed each time, and OnAppearing runs again when it
            // is popped.
            await Navigation.PushAsync(settings);
        }
        
        private void TranslatePage()
        {
            Localization local = new Localization();
            contentPage.Title = local.translate("workSpace");
            toolBarItem.Text = local.translate("toolBar");
            Cs_title.Text = local.translate("mp_conntion status_title");
            mp_BS.Text = local.translate("mp_bat_title");
            prossec_at.Text = local.translate("mp_pa_title");
            nameOfDev.Text = local.translate("mp_pa_name_dev");
            dev_add.Text = local.translate("mp_pa_address");
            dutyPwm.Text = local.translate("mp_pa_pwm");
            time_pa.Text = local.translate("mp_pa_time");
            secLeftLabel.Text = local.translate("mp_sec_left");
            // The Start label is reset on every appearance, which is why the toolbar stays
            // disabled while a run is active.
            startBtn.Text = local.translate("mp_start_btn");
            hrs.Text = local.translate("hrs");
            min.Text = local.translate("min");
            sec.Text = local.translate("sec");
        }

        /// <summary>
        /// This matches ConnectionCheck, except that it also sets disconnectBtn's label in the
        /// connected branch, so the button is right when the page first shows.
        /// </summary>
        private void TranslateConnectionLabels()
        {
            Localization local = new Localization();
            
            if (FindConnectedDevice(adapter, connectedDevice))
            {
                connectStatusLabel.Text = local.translate("mp_p_conn");
                connectStatusLabel.TextColor = Color.FromHex("#3ebe42");
                aName.Text = connectedDevice.Name;
                aName.TextColor = Color.FromHex("#3ebe42");
                aAddress.Text = GetMac(connectedDevice);
                aAddress.TextColor = Color.FromHex("#3ebe42");    
                disconnectBtn.Text = local.translate("discBtn");
            }
            else
            {
                connectStatusLabel.Text = local.translate("mp_n_conn");
                connectStatusLabel.TextColor = Color.FromHex("#d54040");
                aName.Text = local.translate("mp_n_conn");
                aName.TextColor = Color.FromHex("#d54040");
                aAddress.Text = local.translate("mp_n_conn");
                aAddress.TextColor = Color.FromHex("#d54040");      
                disconnectBtn.Text = local.translate("cBtn");
                
            }
        }
    }
}
