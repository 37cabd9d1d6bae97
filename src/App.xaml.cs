/*
 * Starts the app on MainPage inside a NavigationPage, so pages can be pushed.
 */
namespace LED_HAT_V5_android_V1;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		MainPage = new NavigationPage(new MainPage());
	}
}
