// Stand-in for the phone's screen: starts the app through MauiProgram as Android does, shows the
// page on top as text and turns typed lines into touches. The tests start the app through it too.
using System.Globalization;
using System.Reflection;
using System.Text;
using LED_HAT_V5_android_V1;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Syncfusion.Maui.Sliders;

namespace Phone;

public class Touchscreen
{
	readonly MainLoop loop;
	readonly Window window;

	Touchscreen(MainLoop loop, Window window)
	{
		this.loop = loop;
		this.window = window;
	}

	/// <summary>Sets up what Android gives the app, starts it and opens its window.</summary>
	public static Touchscreen Start()
	{
		var loop = MainLoop.StartOnThisThread();
		DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());
		var mauiApp = MauiProgram.CreateMauiApp();
		typeof(Preferences).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)
			.Invoke(null, new object[] { new MemoryPreferences() });
		var app = mauiApp.Services.GetRequiredService<IApplication>();
		var window = (Window)app.CreateWindow(null);
		var phone = new Touchscreen(loop, window);
		loop.Run(TimeSpan.Zero);
		return phone;
	}

	public Page Page => window.Page is NavigationPage nav ? nav.CurrentPage : window.Page;

	/// <summary>Does one touch; returns why the phone refused it, or null.</summary>
	public string Do(string line)
	{
		loop.Run(TimeSpan.Zero);
		var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return null;
		var target = words.Length > 1 ? Page.FindByName<Element>(words[1]) : null;
		if (target == null && words[0] is "tap" or "type" or "toggle" or "slide")
			return "no " + (words.Length > 1 ? words[1] : "name") + " on this page";
		if (target is VisualElement { IsEnabled: false } or ToolbarItem { IsEnabled: false })
			return words[1] + " is disabled";
		if (target is VisualElement { IsVisible: false })
			return words[1] + " is not on the screen";
		switch (words[0], target)
		{
			case ("tap", Button button):
				button.SendClicked();
				break;
			case ("tap", ToolbarItem item):
				((IMenuItemController)item).Activate();
				break;
			case ("type", Entry entry):
				Type(entry, words.Length > 2 ? words[2] : "");
				break;
			case ("toggle", Switch toggle):
				toggle.IsToggled = !toggle.IsToggled;
				break;
			case ("slide", SfSlider slider) when double.TryParse(words.ElementAtOrDefault(2), CultureInfo.InvariantCulture, out double value):
				slider.Value = value;
				break;
			case ("pick", _):
				var list = Views(Page).OfType<ListView>().FirstOrDefault();
				var rows = list?.ItemsSource?.Cast<object>().ToList();
				if (rows == null || !int.TryParse(words.ElementAtOrDefault(1), out int row) || row < 0 || row >= rows.Count)
					return "no such row on this page";
				list.SelectedItem = rows[row];
				break;
			case ("back", _):
				Page.Navigation.PopAsync();
				break;
			case ("wait", _) when double.TryParse(words.ElementAtOrDefault(1), CultureInfo.InvariantCulture, out double seconds):
				loop.Run(TimeSpan.FromSeconds(seconds));
				break;
			default:
				return "no such touch: " + line;
		}
		loop.Run(TimeSpan.Zero);
		return null;
	}

	// Focuses the entry, clears it, types the text a key at a time, presses Done and leaves it.
	static void Type(Entry entry, string text)
	{
		((IView)entry).IsFocused = true;
		entry.Text = "";
		foreach (var key in text.Take(entry.MaxLength))
			entry.Text += key;
		entry.SendCompleted();
		((IView)entry).IsFocused = false;
	}

	/// <summary>The page on top as text: title, toolbar items, then each named view on screen.</summary>
	public string Screen()
	{
		var page = Page;
		var text = new StringBuilder($"== {page.Title} ==\n");
		foreach (var item in page.ToolbarItems)
			text.Append($"[{item.StyleId}: {item.Text}{(item.IsEnabled ? "" : " (disabled)")}]\n");
		foreach (var view in Views(page).Where(v => v.StyleId != null))
		{
			var value = view switch
			{
				Label label => label.Text,
				Button button => button.Text,
				Entry entry => entry.Text,
				Switch toggle => toggle.IsToggled ? "on" : "off",
				SfSlider slider => slider.Value.ToString(CultureInfo.InvariantCulture),
				ProgressBar bar => bar.Progress.ToString("0.####", CultureInfo.InvariantCulture),
				ActivityIndicator spinner => spinner.IsRunning ? "scanning" : "",
				ListView list => string.Concat((list.ItemsSource ?? Array.Empty<object>()).Cast<object>()
					.Select((item, row) => $"\n  {row}: {Row(list, item)}")),
				_ => null,
			};
			if (value != null)
				text.Append($"{view.StyleId}: {(view is ListView ? value : value.Replace("\n", " "))}{(view.IsEnabled ? "" : " (disabled)")}\n");
		}
		return text.ToString();
	}

	static string Row(ListView list, object item)
	{
		var cell = (ViewCell)list.ItemTemplate.CreateContent();
		cell.BindingContext = item;
		return string.Join("  ", Views(cell.View).OfType<Label>().Select(l => l.Text));
	}

	// The views on screen under a page or view, in tree order; hidden ones and their children left out.
	static IEnumerable<VisualElement> Views(IVisualTreeElement parent)
	{
		foreach (var child in parent.GetVisualChildren().OfType<VisualElement>().Where(v => v.IsVisible))
		{
			yield return child;
			foreach (var view in Views(child))
				yield return view;
		}
	}
}

// Named font sizes as Android gives them.
class FontSizes : IFontNamedSizeService
{
	public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
	{
		NamedSize.Micro => 10,
		NamedSize.Small or NamedSize.Caption => 12,
		NamedSize.Medium => 16,
		NamedSize.Large => 20,
		NamedSize.Subtitle => 18,
		NamedSize.Header => 22,
		NamedSize.Title => 24,
		_ => 14,
	};
}

// The phone's stored preferences, kept in memory for one start of the app.
class MemoryPreferences : IPreferences
{
	readonly Dictionary<string, object> values = new();

	public bool ContainsKey(string key, string sharedName = null) => values.ContainsKey(key);
	public void Remove(string key, string sharedName = null) => values.Remove(key);
	public void Clear(string sharedName = null) => values.Clear();

	public void Set<T>(string key, T value, string sharedName = null)
	{
		if (value == null)
			values.Remove(key);
		else
			values[key] = value;
	}

	public T Get<T>(string key, T defaultValue, string sharedName = null) =>
		values.TryGetValue(key, out var value) ? (T)value : defaultValue;
}
