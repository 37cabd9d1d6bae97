/*
 * Builds the MAUI app around App, registering nothing else.
 */
namespace LED_HAT_V5_android_V1;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder.UseMauiApp<App>();
		return builder.Build();
	}
}
