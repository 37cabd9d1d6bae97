/*
 * Checks three edge cases: a stored language that is neither eng nor rus, a run the hat ends by
 * itself, and a reconnect to a saved device that has left range.
 */
using Microsoft.Maui.Storage;
using Xunit;

namespace LED_HAT_V5_android_V1.Tests;

// The rules the jobs rest on, where a fault would hide.
public class RuleTests : PhoneTest
{
	[Fact]
	public void A_stored_language_other_than_eng_or_rus_shows_error_and_the_switch_off()
	{
		Preferences.Set("lang", "de");
		Do("tap toolBarItem");
		Assert.Equal("error", Shows("LangSelectTitle"));
		Assert.Equal("off", Shows("langSelector"));
	}

	[Fact]
	public void A_run_that_the_hat_ends_resets_the_page_in_its_language_and_frees_settings()
	{
		Do("tap toolBarItem", "toggle langSelector", "type secEntry 2");
		ConnectFromSettings();
		Do("tap startBtn");
		Assert.Equal("Стоп", Shows("startBtn"));
		// The hat counts 2 seconds down to 0, so after 3 seconds the page is reset and still in
		// Russian.
		Do("wait 3");
		Assert.Equal("Начать", Shows("startBtn"));
		Assert.Equal("0", Shows("secLeft"));
		Assert.Equal("Настройки", Shows("toolBarItem"));
	}

	[Fact]
	public void Connect_to_a_saved_device_out_of_range_leaves_the_page_not_connected()
	{
		Do("tap toolBarItem");
		ConnectFromSettings();
		Do("tap disconnectBtn");
		// An empty list leaves no device in range.
		Environment.SetEnvironmentVariable("BLE_DEVICES", "");
		Do("tap disconnectBtn", "wait 6", "wait 1.5");
		Assert.Equal("not connected", Shows("connectStatusLabel"));
		Assert.Equal("Connect", Shows("disconnectBtn"));
	}
}
