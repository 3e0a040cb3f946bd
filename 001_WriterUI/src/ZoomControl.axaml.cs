/*
 * Keeps a fractional zoom scale and a whole-number percentage in step in both directions, and
 * ticks the preset radio button that matches the scale. A change to Scale writes the rounded
 * percentage and refreshes the buttons. A change to the percentage writes Scale back, treating
 * null or non-positive values as 10. OnScaleChanged turns string parameters into a new Scale.
 */
using System;
using System.Globalization;
using System.Reactive.Subjects;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using ReactiveUI;

namespace Writer.UI;

public partial class ZoomControl : UserControl
{
    /// <summary>
    /// Defaults to 1.0 and binds two-way, so a bound parent sees zoom changes made inside the
    /// control.
    /// </summary>
    public static readonly StyledProperty<double> ScaleProperty =
        AvaloniaProperty.Register<ZoomControl, double>(
            nameof(Scale),
            defaultValue: 1.0,
            defaultBindingMode: BindingMode.TwoWay);
    
    public static readonly StyledProperty<int?> ScaleToShowProperty =
        AvaloniaProperty.Register<ZoomControl, int?>(
            nameof(ScaleToShow),
            defaultValue: 100,
            defaultBindingMode: BindingMode.TwoWay);

    public double Scale
    {
        get => GetValue(ScaleProperty);
        set => SetValue(ScaleProperty, value);
    }

    public int? ScaleToShow
    {
        get => GetValue(ScaleToShowProperty);
        set => SetValue(ScaleToShowProperty, value);
    }

    public ZoomControl()
    {
        InitializeComponent();
        this.GetObservable(ScaleProperty).Subscribe(e =>
        {
            // Rounded, so a scale like 0.29 shows as 29. The resulting ScaleToShow change feeds
            // back into Scale, which then settles.
            SetValue(ScaleToShowProperty, (int)Math.Round(e * 100));
            UpdateButtonStates(e);
        });
        this.GetObservable(ScaleToShowProperty).Subscribe(e =>
        {
            // Null, zero or negative percentages fall back to 10, giving a scale of 0.1.
            if (e <= 0 || !e.HasValue)
                e = 10;
            // Dividing by 100d keeps the fraction, so 150 becomes 1.5 rather than 1.
            SetValue(ScaleProperty, e.Value / 100d);
        });
    }

    private void UpdateButtonStates(double currentScale)
    {
        // A tolerance of 0.001 absorbs floating-point differences; a scale matching no preset
        // leaves every button unchecked.
        Zoom20Radio.IsChecked = Math.Abs(currentScale - 0.2) < 0.001;
        Zoom50Radio.IsChecked = Math.Abs(currentScale - 0.5) < 0.001;
        Zoom70Radio.IsChecked = Math.Abs(currentScale - 0.7) < 0.001;
        Zoom100Radio.IsChecked = Math.Abs(currentScale - 1.0) < 0.001;
        Zoom150Radio.IsChecked = Math.Abs(currentScale - 1.5) < 0.001;
        Zoom200Radio.IsChecked = Math.Abs(currentScale - 2.0) < 0.001;
        Zoom300Radio.IsChecked = Math.Abs(currentScale - 3.0) < 0.001;
        Zoom400Radio.IsChecked = Math.Abs(currentScale - 4) < 0.001;
        Zoom600Radio.IsChecked = Math.Abs(currentScale - 6) < 0.001;
        Zoom1000Radio.IsChecked = Math.Abs(currentScale - 10) < 0.001;
    }

    public void OnScaleChanged(object? parameter)
    {
        // Parses with the invariant culture so "1.5" reads as 1.5 in any locale; non-string or
        // unparseable parameters leave Scale unchanged.
        if (parameter is string scaleString && double.TryParse(scaleString, NumberStyles.Float, CultureInfo.InvariantCulture, out double newScale))
        {
            Scale = newScale;
        }
    }
}
