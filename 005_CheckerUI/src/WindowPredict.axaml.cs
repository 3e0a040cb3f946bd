/*
 * A movable popup that lets the user step through candidate strings in its model and insert the
 * one shown. The model is the data context: Index points into Items, Text mirrors Items[Index],
 * and the Prev/Next enabled flags are recomputed after each change. Insert raises PredictInserted
 * with the text and hides the window; the toggle handlers flip gathering flags on the model's
 * WindowManagerModel.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Checker.UI;

public partial class WindowPredict:Window
{
    public WindowPredictModel Model { get; } = new();
    public event EventHandler<string>? PredictInserted;
    public event EventHandler? NextRequested;
    public event EventHandler? PrevRequested;
    public WindowPredict()
    {
        // Assigned before InitializeComponent so the bindings in the markup resolve against Model
        // when it loads.
        DataContext = Model;
        InitializeComponent();
    }
    public void Reset()
    {
        // Index is left unchanged here, so the enabled flags computed below come only from the
        // now-empty list.
        Model.Items.Clear();
        Model.Text = string.Empty;
        AutoUpdateUIView();
    }
    private void AutoUpdateUIView()
    {
        // For example, with 3 items and Index 2, Prev is enabled and Next is disabled.
        Model.PrevEnabled = Model.Items.Count > 0 && Model.Index > 0;
        Model.NextEnabled = Model.Items.Count > 0 && Model.Index < Model.Items.Count - 1;
    }
    private void OnDargWindow(object? s, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
    public void Insert()
    {
        // A null Text is sent as an empty string, so handlers always receive a non-null value.
        PredictInserted?.Invoke(this, Model.Text ?? string.Empty);
        Hide();
    }
    private void ButtonInsert_OnClick(object? sender, RoutedEventArgs e)
    {
        Insert();
    }
    private void ButtonNext_OnClick(object? sender, RoutedEventArgs e)
    {
        if (Model.Items.Count > 0 && Model.Index < Model.Items.Count - 1)
        {
            Model.Index += 1;
            Model.Text = Model.Items[Model.Index];
        }
        AutoUpdateUIView();
        // NextRequested is raised even when the index is already at the end, whereas Prev returns
        // early without raising its event.
        NextRequested?.Invoke(this, EventArgs.Empty);
    }
    private void ButtonClose_OnClick(object? sender, RoutedEventArgs e)
    {
        Hide();
    }
    private void ButtonPrev_OnClick(object? sender, RoutedEventArgs e)
    {
        if (Model.Items.Count == 0 || Model.Index <= 0)
            return;
        Model.Index -= 1;
        Model.Text = Model.Items[Model.Index];
        AutoUpdateUIView();
        PrevRequested?.Invoke(this, EventArgs.Empty);
    }
    public void SetPosition(PixelPoint position)
    {
        Position = position;
        var size = Screens.ScreenFromWindow(this)?.WorkingArea;
        if(size is null) return;
        var widthAvailable = size.Value.Right - position.X;
        var heightAvailable = size.Value.Bottom - position.Y;
        // The working area is in physical pixels, and dividing by the scaling gives window units.
        // For example, Right 1920 minus X 1500 is 420, which becomes 210 at scaling 2.
        widthAvailable = (int)(widthAvailable / RenderScaling);
        heightAvailable = (int)(heightAvailable / RenderScaling);
        // Clamped to at least 100 so the window never shrinks below that size near the screen
        // edge.
        MaxWidth = widthAvailable > 100 ? widthAvailable : 100;
        MaxHeight = heightAvailable > 100 ? heightAvailable : 100;
    }
    private void GatherPart_OnClick(object? sender, RoutedEventArgs e) => Model.WindowManagerModel.IsPredictPart= !Model.WindowManagerModel.IsPredictPart;
    private void GatherSentence_OnClick(object? sender, RoutedEventArgs e) => Model.WindowManagerModel.IsPredictSentence= !Model.WindowManagerModel.IsPredictSentence;
    private void GatherParagraph_OnClick(object? sender, RoutedEventArgs e) => Model.WindowManagerModel.IsPredictParagraph= !Model.WindowManagerModel.IsPredictParagraph;
    private void GatherPrevParagraph_OnClick(object? sender, RoutedEventArgs e) => Model.WindowManagerModel.PredictRefrencePrevParagraph= !Model.WindowManagerModel.PredictRefrencePrevParagraph;
    /// <summary>
    /// Hovering the window extends it, and leaving it collapses it again.
    /// </summary>
    private void InputElement_OnPointerEntered(object? sender, PointerEventArgs e) => Model.IsExtended= true;

    private void InputElement_OnPointerExited(object? sender, PointerEventArgs e) => Model.IsExtended =false;
}
