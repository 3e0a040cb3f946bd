/*
 * Shows a draggable dialog that tells subscribers whether the user accepted or rejected, then
 * hides itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;

namespace EditorCore;

public partial class WindowAction : Window
{
	public WindowActionModel Model { get; set; } = new WindowActionModel();
	public EventHandler EventAccept;
	public EventHandler EventReject;
	public WindowAction()
    {
        // The binding context is fixed here, so later assigning a new Model does not update what
        // the view binds to.
        DataContext = Model;
        Opened += WindowAction_Opened;
        InitializeComponent();

    }

    private void WindowAction_Opened(object sender, EventArgs e)
    {
        
    }

    private void OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        this.BeginMoveDrag(e);
    }

    private void Accept_Click(object sender, RoutedEventArgs e)
    { 
        EventAccept?.Invoke(this, EventArgs.Empty);
        // Hiding rather than closing keeps this instance available to be shown again.
        this.Hide();
    }

    private void Reject_Click(object sender, RoutedEventArgs e)
    {
        EventReject?.Invoke(this, EventArgs.Empty);
        this.Hide();
    }
}
