/*
 * Shows three lists (folder history, file history and favorites) selected by tab index 0, 1 and 2,
 * backed by the HistoryViewModel held by WriterConfig.Instance. Choosing a list entry raises
 * HistoryItemSelected, with the view model disabled while subscribers run. The clear-all button
 * asks for confirmation and then clears the list for the selected tab. Its tooltip names that list
 * and is rebuilt on each tab change.
 */
#nullable disable
using Avalonia.Controls;
using System;
using Avalonia.Interactivity;
using Ursa.Controls;
using Writer.UI.Core.Json;
using Writer.UI.Properties;

namespace Writer.UI;

public partial class HistoryView : UserControl
{
    public HistoryViewModel Model { get; set; }

    public event EventHandler<HistoryItem>? HistoryItemSelected;
    public HistoryView()
    {
        InitializeComponent();
        // Every HistoryView gets the same view model object from the WriterConfig singleton, so
        // all views show and clear the same lists.
        Model = WriterConfig.Instance.HistoryViewModel;
        UpdateToolTip();
    }

    private void ListBox_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Only the first newly added item is used; events with nothing added, or whose first item
        // is not a HistoryItem, do nothing.
        if (e.AddedItems?.Count > 0 && e.AddedItems[0] is HistoryItem historyItem)
        {
            // Enable is cleared before subscribers run, and because any exception is caught here,
            // it is always set back to true afterwards.
            Model.Enable = false;
            try
            {
                HistoryItemSelected?.Invoke(this,historyItem);
            }
            catch (Exception exception)
            {
            }

            Model.Enable = true;
        }
    }
    private async void Button_OnClick(object? sender, RoutedEventArgs e)
    {
        if (TabControl2 is null)
        {
            return;
        }

        var type = Resource.FolderHistory;
        switch (TabControl2?.SelectedIndex)
        {
            case 0:
                type = Resource.FolderHistory;
                break;
            case 1:
                type = Resource.FileHistory;
                break;
            case 2:
                type = Resource.Favorites;
                break;
            // Any other index, including -1 when no tab is selected, returns without showing the
            // dialog.
            default:
                return;
        }

        // For example, with tab 2 selected the prompt is ClearAllHistorySure formatted with the
        // Favorites label; only Yes clears anything.
        var result = await MessageBox.ShowAsync(string.Format(Resource.ClearAllHistorySure, type),
            Resource.DeleteHistory, MessageBoxIcon.Question, MessageBoxButton.YesNo);
        if (MessageBoxResult.Yes == result)
        {
            switch (TabControl2?.SelectedIndex)
            {
                case 0:
                    this.Model.ClearHistoryFolder();
                    break;
                case 1:
                    this.Model.ClearHistoryFile();
                    break;
                case 2:
                    this.Model.ClearFavorite();
                    break;
            }
        }
    }

    private void TabControl2_OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        UpdateToolTip();
    }

    private void UpdateToolTip()
    {
        // Returns early if either control reference is still null, leaving the tooltip unchanged.
        if (ClearAllButton is null ||  TabControl2 is null)
        {
            return;
        }

        var type = Resource.FolderHistory;
        switch (TabControl2?.SelectedIndex)
        {
            case 0:
                type = Resource.FolderHistory;
                break;
            case 1:
                type = Resource.FileHistory;
                break;
            case 2:
                type = Resource.Favorites;
                break;
            default:
                return;
        }

        string tip = string.Format(Resource.ClearAllHistory, type);
        ToolTip.SetTip(ClearAllButton, tip);
    }
}
