/*
 * Each test drives a newly started app only through touches on the phone's screen and reads the
 * results back as text. Settings is opened with the toolbar item and left with back, so values
 * chosen there are also checked on the work space. Preferences live in memory for one start of the
 * app, so stored values do not carry from one test to the next.
 */
using Microsoft.Maui.Storage;
using Xunit;

namespace LED_HAT_V5_android_V1.Tests;

// One test a job, each going through the pages as a user does.
public class JobTests : PhoneTest
{
	[Fact]
	public void Start_opens_the_work_space_in_english_not_connected()
	{
		// With no device linked yet, Start is disabled.
		Assert.StartsWith("== Work space ==", phone.Screen());
		Assert.Equal("not connected", Shows("connectStatusLabel"));
		Assert.Equal("Connect", Shows("disconnectBtn"));
		Assert.Equal("0", Shows("aMinVal"));
		Assert.Equal("1%", Shows("aPwm"));
		Assert.Equal("Start (disabled)", Shows("startBtn"));
	}

	[Fact]
	public void Language_switch_turns_settings_at_once_and_the_work_space_when_it_shows()
	{
		// Turning the switch on selects Russian; the settings title changes at once, and the work
		// space changes once it is back on top.
		Do("tap toolBarItem", "toggle langSelector");
		Assert.Equal("Выбор языка", Shows("LangSelectTitle"));
		Do("back");
		Assert.StartsWith("== Главная ==", phone.Screen());
		Assert.Equal("Начать (disabled)", Shows("startBtn"));
		Do("tap toolBarItem");
		Assert.Equal("on", Shows("langSelector"));
		Do("toggle langSelector");
		Assert.Equal("Language selection", Shows("LangSelectTitle"));
		Do("back");
		Assert.StartsWith("== Work space ==", phone.Screen());
	}

	[Fact]
	public void Run_time_entries_clamp_fill_and_save()
	{
		// 75 minutes and 99 seconds are out of range, so both read back as 59, and the clamped
		// value is what gets stored under minTime.
		Do("tap toolBarItem", "type hrsEntry 12", "type minEntry 75", "type secEntry 99");
		Assert.Equal("59", Shows("minEntry"));
		Assert.Equal("59", Shows("secVal"));
		Assert.Equal("59", Preferences.Get("minTime", ""));
		// An empty hours entry is filled with 0.
		Do("type hrsEntry");
		Assert.Equal("0", Shows("hrsEntry"));
		Assert.Equal("0", Shows("hoursVal"));
		Do("back");
		Assert.Equal("0", Shows("aHrsVal"));
		Assert.Equal("59", Shows("aMinVal"));
		Assert.Equal("59", Shows("aSecVal"));
	}

	[Fact]
	public void Duty_slider_shows_on_settings_and_work_space()
	{
		Do("tap toolBarItem", "slide slider 3");
		Assert.Equal("3%", Shows("dutyLabel"));
		Assert.Equal("3%", Shows("dutyVal"));
		Do("back");
		Assert.Equal("3%", Preferences.Get("duty", ""));
		Assert.Equal("3%", Shows("aPwm"));
	}

	[Fact]
	public void Locks_disable_time_and_duty_and_are_kept()
	{
		// The page is left and reopened after locking, so the disabled state has to come from what
		// was kept.
		Do("tap toolBarItem", "tap lockTimeBtn", "tap lockDutyBtn", "back", "tap toolBarItem");
		Assert.Equal("0 (disabled)", Shows("minEntry"));
		Assert.Equal("1 (disabled)", Shows("slider"));
		Assert.Equal("unlock", Shows("lockTimeBtn"));
		// The phone refuses a touch on a disabled entry, so Do returns a reason instead of null.
		Assert.NotNull(phone.Do("type minEntry 5"));
		Do("tap lockTimeBtn", "tap lockDutyBtn");
		Assert.Equal("0", Shows("hrsEntry"));
		Assert.Equal("1", Shows("slider"));
		Assert.Equal("lock", Shows("lockDutyBtn"));
	}

	[Fact]
	public void Scan_lists_named_devices_with_their_addresses()
	{
		// The device at AB:03 advertises no name, so it is not listed; each row joins its labels
		// with two spaces.
		Do("tap toolBarItem", "tap scanBtn", "tap btnScan", "wait 6");
		var list = phone.Screen();
		Assert.Contains($"0: LED HAT V5  {HatAddress}", list);
		Assert.Contains("1: Lamp  C4:4F:33:12:AB:02", list);
		Assert.DoesNotContain("C4:4F:33:12:AB:03", list);
	}

	[Fact]
	public void Pick_connects_saves_the_device_and_opens_the_work_space()
	{
		Do("tap toolBarItem");
		ConnectFromSettings();
		Assert.StartsWith("== Work space ==", phone.Screen());
		Assert.Equal("connected", Shows("connectStatusLabel"));
		Assert.Equal("LED HAT V5", Shows("aName"));
		Assert.Equal(HatAddress, Shows("aAddress"));
		Assert.Equal("Start", Shows("startBtn"));
		Do("tap toolBarItem");
		Assert.Equal("LED HAT V5", Shows("deviceNameLabel"));
	}

	[Fact]
	public void Start_runs_the_hat_and_stop_ends_it()
	{
		// A hat that no other test's page listens to, so each message it sends is printed once.
		Environment.SetEnvironmentVariable("BLE_DEVICES", "LED HAT V5=C4:4F:33:12:AB:04");
		Do("tap toolBarItem", "type hrsEntry 1", "type minEntry 2", "type secEntry 3", "slide slider 4");
		ConnectFromSettings();
		Do("tap toolBarItem", "back");
		// The frame carries duty 04, code 21 to start, then seconds 03, minutes 02 and hours 01,
		// which the hat counts as 1·3600 + 2·60 + 3 = 3723 seconds.
		Assert.Contains("LED HAT V5 got A0-E0-0A-0E-04-21-03-02-01-0D-0A", HatGets("tap startBtn"));
		Assert.Equal("Stop", Shows("startBtn"));
		Assert.Equal("Settings (disabled)", Shows("toolBarItem"));
		var messages = HatGets("wait 2.5").Split('\n').Where(line => line.StartsWith("Message:")).ToList();
		Assert.Equal(messages.Distinct(), messages);
		// Two ticks within 2.5 seconds take 3723 down to 3721.
		Assert.Equal("3721", Shows("secLeft"));
		Assert.NotEqual("0", Shows("proccesBar"));
		// The same frame with code 22 ends the run.
		Assert.Contains("LED HAT V5 got A0-E0-0A-0E-04-22-03-02-01-0D-0A", HatGets("tap startBtn"));
		Assert.Equal("Start", Shows("startBtn"));
		Assert.Equal("0", Shows("secLeft"));
		Assert.Equal("0", Shows("proccesBar"));
		Assert.Equal("Settings", Shows("toolBarItem"));
	}

	[Fact]
	public void Disconnect_drops_the_link_and_connect_finds_the_saved_device()
	{
		Do("tap disconnectBtn");
		Assert.Equal("Connect", Shows("disconnectBtn"));
		Do("tap toolBarItem");
		ConnectFromSettings();
		// Even with no run going, an end frame with zero duty and zero time must reach the hat
		// before the link drops, because a write to an unconnected hat fails.
		Assert.Contains("LED HAT V5 got A0-E0-0A-0E-00-22-00-00-00-0D-0A", HatGets("tap startBtn", "tap disconnectBtn", "wait 1.5"));
		Assert.Equal("not connected", Shows("connectStatusLabel"));
		Assert.Equal("Connect", Shows("disconnectBtn"));
		Assert.Equal("Start (disabled)", Shows("startBtn"));
		// Tapping while disconnected reconnects to the saved address, and the waits give the scan
		// time to finish.
		Do("tap disconnectBtn", "wait 6", "wait 1.5");
		Assert.Equal("connected", Shows("connectStatusLabel"));
		Assert.Equal("Disconnect", Shows("disconnectBtn"));
		Assert.Equal(HatAddress, Shows("aAddress"));
	}
}
