// Stand-in for the phone: starts the app as Android would, prints its screen as text and takes
// each line typed on standard input as a touch.
var phone = Phone.Touchscreen.Start();
Console.WriteLine(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
	var refused = phone.Do(line);
	if (refused != null)
		Console.WriteLine(refused);
	Console.WriteLine(phone.Screen());
}
