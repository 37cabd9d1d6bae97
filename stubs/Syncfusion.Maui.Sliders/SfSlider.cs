// Stand-in for Syncfusion's SfSlider (the Syncfusion.Maui.Sliders package is not served here):
// a View with the members that Settings.xaml and Settings.xaml.cs use, and no drawing.
namespace Syncfusion.Maui.Sliders;

/// <summary>
/// These arguments carry no values in this stub, unlike Syncfusion's, which give the slider's
/// OldValue and NewValue.
/// </summary>
public class SliderValueChangedEventArgs : EventArgs
{
}

public class SfSlider : View
{
	public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfSlider), 0.0, propertyChanged: OnRangeChanged);
	public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfSlider), 1.0, propertyChanged: OnRangeChanged);
	public static readonly BindableProperty StepSizeProperty = BindableProperty.Create(nameof(StepSize), typeof(double), typeof(SfSlider), 0.0, propertyChanged: OnRangeChanged);
	public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfSlider), 0.0,
		coerceValue: (b, v) => ((SfSlider)b).Snap((double)v),
		propertyChanged: (b, o, n) => ((SfSlider)b).ValueChanged?.Invoke(b, new SliderValueChangedEventArgs()));

	public event EventHandler<SliderValueChangedEventArgs> ValueChanged;

	public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
	public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
	public double StepSize { get => (double)GetValue(StepSizeProperty); set => SetValue(StepSizeProperty, value); }
	public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

	static void OnRangeChanged(BindableObject b, object o, object n) => b.CoerceValue(ValueProperty);

	// Keeps a value within Minimum..Maximum and on a step counted from Minimum.
	double Snap(double value)
	{
		if (StepSize > 0)
			value = Minimum + Math.Round((value - Minimum) / StepSize) * StepSize;
		return Math.Clamp(value, Minimum, Math.Max(Minimum, Maximum));
	}
}
