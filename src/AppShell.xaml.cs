/*
 * Shell page that loads its XAML layout when constructed.
 */
namespace LED_HAT_V5_android_V1;

public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();
	}
}
