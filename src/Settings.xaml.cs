/*
 * Drives a settings page that fills the timer entries (hours, minutes, seconds), the duty slider,
 * the device name and the language switch from Preferences each time it appears, and writes edits
 * back. Each time entry copies its text into a summary label and Preferences when it loses focus,
 * and the slider copies its value into two duty labels. The lock buttons flip the stored "timeSet"
 * and "dutySet" flags, which enable or disable those inputs. TranslateSettingsPage sets translated
 * captions and re-applies both flags, so a lock survives leaving the page. A password prompt
 * widens the slider range to 1–30, and relocking narrows it to 1–5.
 */
namespace LED_HAT_V5_android_V1;

public partial class Settings : ContentPage
{
    int count = 0;
    /// <summary>
    /// Compared with the text from the prompt in lockBtn_Clicked; only an exact match widens the
    /// slider range.
    /// </summary>
    string pas = "<pro-mode-password>";
    public Settings()
    {
        InitializeComponent();
    }
    protected override void OnAppearing()
    {
        // Runs before the values are loaded so the stored lock flags have already set which inputs
        // are enabled.
        TranslateSettingsPage();
        hrsEntry.Text = Preferences.Get("hrsTime", "0");
        minEntry.Text = Preferences.Get("minTime", "0");
        secEntry.Text = Preferences.Get("secTime", "0");

        hoursVal.Text = Preferences.Get("hrsTime", "0");
        minVal.Text = Preferences.Get("minTime", "0");
        secVal.Text = Preferences.Get("secTime", "0");

        deviceNameLabel.Text = Preferences.Get("deviceName", "none");

        dutyVal.Text = Preferences.Get("duty", "1%");
        // The duty is stored with a trailing percent sign, so the last character is dropped before
        // parsing: "12%" becomes "12" and then 12. If parsing fails, val stays 0.
        double.TryParse(Preferences.Get("duty", "1%").ToCharArray().SkipLast(1).ToArray(), out double val);
        slider.Value = val;
        dutyLabel.Text = Preferences.Get("duty", "1%");

        // Only "rus" turns the switch on; the default "0" and "eng" both leave it off. A change to
        // IsToggled here raises Toggled, which rewrites "lang" and translates the page again.
        if (Preferences.Get("lang", "0") == "rus")
        {
            langSelector.IsToggled = true;
        }
        else
        {
            langSelector.IsToggled = false;
        }

        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        // Saves the summary labels, not the entries; they are updated only in the Unfocused
        // handlers, so text still in a focused entry is not stored here.
        Preferences.Set("hrsTime", hoursVal.Text);
        Preferences.Set("minTime", minVal.Text);
        Preferences.Set("secTime", secVal.Text);
        Preferences.Set("duty", dutyLabel.Text);

        base.OnDisappearing();
    }
    private void slider_ValueChanged(object sender, Syncfusion.Maui.Sliders.SliderValueChangedEventArgs e)
    {
        // A value of 3 gives "3%", the form that OnAppearing strips back to a number.
        dutyLabel.Text = slider.Value.ToString() + "%";
        dutyVal.Text = dutyLabel.Text;
    }
    private async void lockBtn_Clicked(object sender, EventArgs e)
    {
        // The button caption doubles as the state: "unlock" means the narrow range is active.
        if (lockBtn.Text == "unlock")
        {
            var checkPas = await DisplayPromptAsync("Pasword", "Enter a pasword to get acsess to professonal mode", "OK", "Cancel");
            if (checkPas == pas)
            {
                await DisplayAlert("Successfully", "Pasword is correct ", "OK");
                slider.Maximum = 30;
                slider.Minimum = 1;
                lockBtn.Text = "lock";
            }
            else
            {
                await DisplayAlert("Error", "Pasword is not correct ", "OK");
            }
        }
        else if (lockBtn.Text == "lock")
        {
            // Relocking clamps an out-of-range value: 20 becomes 5.
            slider.Maximum = 5;
            slider.Minimum = 1;
            if (slider.Value > slider.Maximum)
            {
                slider.Value = slider.Maximum;
            }
            lockBtn.Text = "unlock";
        }
    }

    private void lockTimeBtn_Clicked(object sender, EventArgs e)
    {
        Localization l = new Localization();
        // "0" means the entries are editable, and the button offers to lock them. A stored value
        // other than "0" or "1" matches neither branch, so the click does nothing.
        if (Preferences.Get("timeSet", "0") == "0")
        {
            hrsEntry.IsEnabled = false;
            minEntry.IsEnabled = false;
            secEntry.IsEnabled = false;
            lockTimeBtn.Text = l.translate("unlock");
            Preferences.Set("timeSet", "1");

        }
        else if (Preferences.Get("timeSet", "0") == "1")
        {
            hrsEntry.IsEnabled = true;
            minEntry.IsEnabled = true;
            secEntry.IsEnabled = true;
            timeBoard.BackgroundColor = null;
            lockTimeBtn.Text = l.translate("lock");
            Preferences.Set("timeSet", "0");

        }
    }

    private void lockDutyBtn_Clicked(object sender, EventArgs e)
    {
        Localization l = new Localization();
        if (Preferences.Get("dutySet", "0") == "0")
        {
            slider.IsEnabled = false;
            slider.BackgroundColor = Color.FromHex("#AAAA");
            lockDutyBtn.Text = l.translate("unlock");
            Preferences.Set("dutySet", "1");

        }
        else if (Preferences.Get("dutySet", "0") == "1")
        {
            slider.IsEnabled = true;
            slider.BackgroundColor = null;
            lockDutyBtn.Text = l.translate("lock");
            Preferences.Set("dutySet", "0");

        }
    }

    private void scanBtn_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new ConnectionPage());
    }

    private void hrsEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Jumps to the minutes entry once two digits are typed, but only while the minutes entry
        // still holds null text.
        if (hrsEntry.Text.Length == 2 && minEntry.Text == null)
        {
            hrsEntry.Unfocus();
            minEntry.Focus();
        }
    }

    private void minEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (minEntry.Text.Length == 2)
        {
            // A failed parse leaves a at 0, so there is no clamp. "75" becomes "59". Setting Text
            // raises TextChanged again, but "59" passes the check unchanged.
            int.TryParse(minEntry.Text, out int a);
            if (a > 59) { minEntry.Text = "59"; }

        }
        if (minEntry.Text.Length == 2 && secEntry.Text == null)
        {
            minEntry.Unfocus();
            secEntry.Focus();
        }
    }

    private void secEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (secEntry.Text.Length == 2)
        {
            // Same clamp as minutes. Two digits also end the input here, since seconds have no
            // next entry.
            int.TryParse(secEntry.Text, out int a);
            if (a > 59) { secEntry.Text = "59"; }
            secEntry.Unfocus();
            //GET NEXT FOCUS 
            secEntry.IsEnabled = false;
            secEntry.IsEnabled = true;
        }
    }

    private void hrsEntry_Completed(object sender, EventArgs e)
    {
        // An empty field is turned into "0" before the entry loses focus, so the summary and
        // Preferences never hold an empty time part after Completed.
        if (hrsEntry.Text.Length == 0) { hrsEntry.Text = "0"; }
        // Unfocus raises hrsEntry_Unfocused, which saves the "0" that may have been filled in just
        // above.
        hrsEntry.Unfocus();
        hrsEntry.IsEnabled = false;
        hrsEntry.IsEnabled = true;
    }

    private void minEntry_Completed(object sender, EventArgs e)
    {
        if (minEntry.Text.Length == 0) { minEntry.Text = "0"; }
        minEntry.Unfocus();
        minEntry.IsEnabled = false;
        minEntry.IsEnabled = true;
    }

    private void secEntry_Completed(object sender, EventArgs e)
    {
        if (secEntry.Text.Length == 0) { secEntry.Text = "0"; }
        secEntry.Unfocus();
        secEntry.IsEnabled = false;
        secEntry.IsEnabled = true;
    }

    private void hrsEntry_Unfocused(object sender, FocusEventArgs e)
    {
        // This is the only place where edited time text reaches its summary label and Preferences
        // while the page is open.
        Preferences.Set("hrsTime", hrsEntry.Text);
        hoursVal.Text = hrsEntry.Text;
    }
    private void minEntry_Unfocused(object sender, FocusEventArgs e)
    {
        Preferences.Set("minTime", minEntry.Text);
        minVal.Text = minEntry.Text;
    }
    private void secEntry_Unfocused(object sender, FocusEventArgs e)
    {
        Preferences.Set("secTime", secEntry.Text);
        secVal.Text = secEntry.Text;
    }

    private void langSelector_Toggled(object sender, ToggledEventArgs e)
    {
        if (langSelector.IsToggled)
        {
            // The stored value is read by OnAppearing and by Localization, so the captions follow
            // as soon as the page is translated below.
            Preferences.Set("lang", "rus");
        }
        else
        {
            Preferences.Set("lang", "eng");
        }
        TranslateSettingsPage();

    }
    private void TranslateSettingsPage()
    {
        Localization l = new Localization();
        SetPageTitle.Title = l.translate("st_title");
        LangSelectTitle.Text = l.translate("st_lang");
        hours.Text = l.translate("st_tp_hrs");
        minutes.Text = l.translate("st_tp_min");
        seconds.Text = l.translate("st_tp_sec");
        DutyTitle.Text = l.translate("st_dc_title");
        time.Text = l.translate("st_pa_time");
        duty.Text = l.translate("st_pa_duty");
        hrs.Text = l.translate("hrs/");
        min.Text = l.translate("min/");
        sec.Text = l.translate("sec/");
        myDevL.Text= l.translate("st_pa_myDevice");
        scanBtn.Text = l.translate("st_scan");

        // Re-applying the flags on every translation keeps the enabled state and button captions
        // matched to the stored locks after navigation or a language change.
        if (Preferences.Get("dutySet", "0") == "0")
        {

            slider.IsEnabled = true;
            slider.BackgroundColor = null;
            lockDutyBtn.Text = l.translate("lock");

        }
        else if (Preferences.Get("dutySet", "0") == "1")
        {
            slider.IsEnabled = false;
            slider.BackgroundColor = Color.FromHex("#AAAA");
            lockDutyBtn.Text = l.translate("unlock");

        }

        if (Preferences.Get("timeSet", "0") == "0")
        {
            hrsEntry.IsEnabled = true;
            minEntry.IsEnabled = true;
            secEntry.IsEnabled = true;
            timeBoard.BackgroundColor = null;
            lockTimeBtn.Text = l.translate("lock");

        }
        else if (Preferences.Get("timeSet", "0") == "1")
        {
            hrsEntry.IsEnabled = false;
            minEntry.IsEnabled = false;
            secEntry.IsEnabled = false;
            lockTimeBtn.Text = l.translate("unlock");

        }
        // The margin is 20 only when the translated label equals that exact two-line string; any
        // other text gets 10.
        if (myDevL.Text == "Мое\nустройство") { deviceNameLabel.Margin = 20; } else { deviceNameLabel.Margin = 10; }

    }
    private void TranslateBtns()
    {

    }
}
