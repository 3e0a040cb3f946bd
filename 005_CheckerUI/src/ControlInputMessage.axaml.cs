using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Checker.Lib.API;
using CheckLib;

namespace Checker.UI;

/// <summary>
/// The command input of the generate window: reference text, the chosen command and its
/// requirement; sending starts WindowManager.GenerateText, sending again while generating stops it.
/// </summary>
public partial class ControlInputMessage : UserControl
{
    public ControlInputMessageModel Model { get; }

    public ControlInputMessage()
    {
        Model = new ControlInputMessageModel();
        Model.PlaceholderText = Model.WindowManagerModel.InputPlaceholderText;
        DataContext = Model;
        InitializeComponent();
        Reference.ClearReferenceTextEvent += (s, e) => Model.ClearReferenceText();
        CommandButton.Flyout = CreateCommandMenu();
    }

    private MenuFlyout CreateCommandMenu()
    {
        var menu = new MenuFlyout();
        foreach (var (categoryName, commandItems) in WindowManager.GenerateCommandItems)
        {
            var category = new MenuItem { Header = categoryName };
            foreach (var commandName in commandItems)
            {
                var item = new MenuItem { Header = commandName.ToString() };
                item.Click += (s, e) => Model.CommandName = commandName;
                category.Items.Add(item);
            }
            menu.Items.Add(category);
        }
        return menu;
    }

    /// <summary>
    /// Called when the generate window is shown or hidden: the reference follows the host only
    /// while the window is showing.
    /// </summary>
    public void SetIsShowing(bool isShowing)
    {
        Model.Watching = isShowing;
        if (isShowing)
            Model.UpdateReference();
    }

    private void Send()
    {
        if (Model.WindowManagerModel.IsGenerating)
        {
            GenerateApi.Instance.Cancel();
            return;
        }
        WindowManager.Instance.GenerateText(Model.ReferenceText ?? "");
    }

    private void SendButton_Click(object? sender, RoutedEventArgs e) => Send();

    private void InputBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && e.KeyModifiers == KeyModifiers.None)
        {
            e.Handled = true;
            Send();
        }
    }
}
