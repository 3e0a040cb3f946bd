/*
 * A window that shows generated text. It keeps itself inside the screen's working area whenever it
 * moves, and tells InputMessage whether it is showing each time its visibility changes.
 * Generated-text actions are handled here first: plain text can be copied, and any non-empty text
 * can be written to a temporary file and opened. Every action is then passed on to the window
 * manager's inspect helper. The close button only hides the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Checker.Lib;
using Checker.Lib.Reactive;
using ImageLibAvalonia;
using Semi.Avalonia;
using Ursa.Controls;
using Ursa.Themes.Semi;

namespace Checker.UI;

public partial class WindowGenerate : Window
{
    public WindowGenerateModel Model { get; set; }

    public WindowGenerate()
    {
        // The DataContext is set before the XAML loads, so bindings created there resolve against
        // this model.
        this.Model = new WindowGenerateModel();
        DataContext = Model;
        InitializeComponent();
        PositionChanged += PositionChange;
    }

    void PositionChange(object? sender, PixelPointEventArgs e)
    {
        CheckPosition();
    }

    void CheckPosition()
    {
        int x = Position.X;
        int y = Position.Y;
        int newX = x;
        int newY = y;
        var screenSize = ScreenHelper.GetScreenSize(this);
        if (screenSize != null)
        {
            // Width is in device-independent units, so scaling turns it into pixels. For example,
            // a width of 400 at scaling 1.5 is 600 px; at x=1500 in a working area from 0 to 1920
            // the right edge is 2100, so newX becomes 1320. Only the right and bottom edges are
            // clamped.
            if (x + Width * screenSize.Value.Scaling > screenSize.Value.WorkingAreaX + screenSize.Value.WorkingAreaWidth)
            {
                newX = screenSize.Value.WorkingAreaX + screenSize.Value.WorkingAreaWidth - (int)(Width * screenSize.Value.Scaling);
            }

            if (y + Height * screenSize.Value.Scaling > screenSize.Value.WorkingAreaY + screenSize.Value.WorkingAreaHeight)
            {
                newY = screenSize.Value.WorkingAreaY + screenSize.Value.WorkingAreaHeight - (int)(Height * screenSize.Value.Scaling);
            }
        }

        // Position is assigned only when a clamp happened, so a window already inside the area is
        // left alone.
        if (newX != x || newY != y)
        {
            Position = new PixelPoint(newX, newY);
        }
    }
    
    protected override void IsVisibleChanged(AvaloniaPropertyChangedEventArgs e)
    {
        base.IsVisibleChanged(e);

        var newValue = e.GetNewValue<bool>();
        InputMessage.SetIsShowing(newValue);
        
    }

    void OnTitlePointerPressed(object sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    public void UpdateReference()
    {
        InputMessage.Model.UpdateReference();
    }

    public void OnGenerateTextAction(GenerateTextAction action, string? generatedText, bool isHtml)
    {
        // HTML output is never put on the clipboard here.
        if (action == GenerateTextAction.Copy && !isHtml)
        {
            Clipboard?.SetTextAsync(generatedText);
        }
        if (action == GenerateTextAction.Open && !string.IsNullOrEmpty(generatedText))
        {
            // Opened as a document of its own by the desktop's opener.
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.ChangeExtension(System.IO.Path.GetRandomFileName(), isHtml ? ".html" : ".txt"));
            System.IO.File.WriteAllText(file, generatedText);
            UtilLib.OpenUrl(file);
        }
        // This runs for every action, after the local handling, and only if both the manager and
        // its helper exist.
        WindowManager.Instance?.InspectHelper?.DoGenerateTextAction(action, generatedText, isHtml);
    }

    public void ShowGeneratedText(string text)
    {
        RichTextOutput.ShowGeneratedText(text);
    }

    public void AddGeneratedText(string text)
    {
        RichTextOutput.AddGeneratedText(text);
    }

    void CloseWindow(object? sender, RoutedEventArgs e)
    {
        // Hiding keeps the instance for reuse, and IsVisibleChanged then reports false to
        // InputMessage.
        Hide();
    }
}
