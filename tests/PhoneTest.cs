using Phone;
using Xunit;

// The app keeps static state (Preferences, the dispatcher, the radio): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LED_HAT_V5_android_V1.Tests;

// Starts the app through the phone stand-in, as Android does, and touches it as a user does.
public abstract class PhoneTest
{
	protected const string HatAddress = "C4:4F:33:12:AB:01";
	protected readonly Touchscreen phone;

	protected PhoneTest()
	{
		Environment.SetEnvironmentVariable("BLE_DEVICES", $"LED HAT V5={HatAddress};Lamp=C4:4F:33:12:AB:02;=C4:4F:33:12:AB:03");
		phone = Touchscreen.Start();
	}

	protected void Do(params string[] touches)
	{
		foreach (var touch in touches)
			Assert.Null(phone.Do(touch));
	}

	// What a named view shows on the screen, with " (disabled)" when it is disabled.
	protected string Shows(string name) =>
		phone.Screen().Split('\n').Select(line => line.Trim('[', ']')).First(line => line.StartsWith(name + ": "))[(name.Length + 2)..];

	// What the hat printed while the touches were done.
	protected string HatGets(params string[] touches)
	{
		var console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try { Do(touches); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	protected void ConnectFromSettings() => Do("tap scanBtn", "tap btnScan", "wait 6", "pick 0");
}
