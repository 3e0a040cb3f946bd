/*
 * Manages the editor's open tabs and actions on each tab's file. Every tab sits in Tabs and in one
 * of UnPinnedTabs or PinnedTabs: AddTab puts new tabs in the unpinned list, and PinItem moves a
 * tab between the two lists. CloseTab is the single removal path, and the bulk-close and
 * new-window actions call it. It may prompt to save a modified tab, then picks a neighbouring
 * unpinned tab to select and removes the tab from all three lists. SelectTab keeps exactly one
 * TabInfo flagged IsSelected and mirrors it in SelectedItem.
 */
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Media;
using Avalonia.Styling;
using EditorCore;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Tabalonia;
using Ursa.Controls;
using Ursa.Themes.Semi.Controls;
using Writer.UI.Properties;
using Writer.UI.ViewModels;
using TabItem = Avalonia.Controls.TabItem;

namespace Writer.UI;

public class EditorAreaModel : ReactiveObject
{
	private EditorInfo _currentEditorInfo;

	private TabInfo _selectedItem;

	[JsonIgnore]
	public MainWindow MainWindow { get; set; }

	public ObservableCollection<TabInfo> Tabs { get; set; }

	/// <summary>
	/// 非置顶的TabItems
	/// </summary>
	public ObservableCollection<TabInfo> UnPinnedTabs { get; set; }

	/// <summary>
	/// 置顶的TabItems
	/// </summary>
	public ObservableCollection<TabInfo> PinnedTabs { get; set; }

	public ICommand PinItemCommand { get; set; }

	public ICommand CloseItemCommand { get; set; }

	public EditorInfo CurrentEditorInfo
	{
		// Created lazily on first read, without raising a change notification.
		get => _currentEditorInfo ??= new EditorInfo();
		set => this.RaiseAndSetIfChanged(ref _currentEditorInfo, value);
	}

	public bool IsPinnedTabVisible
	{
		// Computed, so any change to PinnedTabs must be followed by raising this property, as
		// CloseTab and PinItem do.
		get => PinnedTabs.Count > 0;
	}

	public TabInfo SelectedItem
	{
		get => _selectedItem;
		set => this.RaiseAndSetIfChanged(ref _selectedItem, value);
	}

	public EditorArea EditorArea{ get; set; }

	public EditorAreaModel()
	{
		Tabs = new ObservableCollection<TabInfo>();
		UnPinnedTabs = new ObservableCollection<TabInfo>();
		PinnedTabs = new ObservableCollection<TabInfo>();
		PinItemCommand = new SimpleParamActionCommand(PinItem);
		CloseItemCommand = new SimpleParamActionCommand(CloseItem);
	}

	public void AddTab(TabInfo tabInfo)
	{
		Tabs.Add(tabInfo);
		UnPinnedTabs.Add(tabInfo);
	}

	/// <summary>
	/// Returns false when the user cancels or saving fails, leaving the tab open; returns true for
	/// a null tab or once the tab is closed.
	/// </summary>
	public async Task<bool> CloseTab(TabInfo tabInfo)
	{
		if (tabInfo == null)
			return true;

		if (tabInfo.EditorInfo?.IsModified == true)
		{
			SelectTab(tabInfo);
			var result = await MessageBox.ShowAsync(Resource.SaveFirst, Resource.SaveFirstTitle,
				MessageBoxIcon.Question,
				MessageBoxButton.YesNoCancel);

			// Yes saves first, No closes without saving, and Cancel aborts the close.
			if (tabInfo.EditorControl != null && result == MessageBoxResult.Yes)
			{
				if (!await tabInfo.EditorControl.Save())
					return false;

				// Saving can pick a new path, so the tab takes the editor's file name.
				tabInfo.FullFileName = tabInfo.EditorControl.FullFileName;
			}
			else
			{
				if (result == MessageBoxResult.Cancel)
					return false;
			}
		}

		// A pinned tab gives -1, which selects the first unpinned tab if there is one. With three
		// unpinned tabs, closing index 0 selects index 1 and closing index 2 selects index 1. A
		// lone tab selects nothing.
		var index = UnPinnedTabs.IndexOf(tabInfo);
		if (index > 0)
		{
			SelectTab(UnPinnedTabs.ElementAt(index - 1));
		}
		else if (index < UnPinnedTabs.Count - 1)
		{
			SelectTab(UnPinnedTabs.ElementAt(index + 1));
		}
		tabInfo.Close();

		// 清除编辑器控件
		if (tabInfo.EditorControl != null)
		{
			EditorArea?.RemoveEditorControl(tabInfo.EditorControl);
			// 在后台线程触发垃圾回收
			Task.Run(() =>
			{
				// Not awaited; forced full collections repeat for about ten seconds in the
				// background.
				for (var i = 0; i < 10; i++)
				{
					GC.Collect(2, GCCollectionMode.Forced, true);
					GC.WaitForPendingFinalizers();
					Thread.Sleep(1000);
				}
			});
		}
		// Remove on a list without the tab does nothing, so all three calls cover pinned and
		// unpinned tabs.
		Tabs.Remove(tabInfo);
		PinnedTabs.Remove(tabInfo);
		UnPinnedTabs.Remove(tabInfo);
		this.RaisePropertyChanged(nameof(IsPinnedTabVisible));
		return true;
	}

	public void CloseItem(object obj)
	{
		// Not awaited, so the close result is discarded.
		CloseTab((obj as TabItem)?.DataContext as TabInfo);
	}

	public void PinItem(object obj)
	{
		if (((obj as TabItem)?.DataContext as TabInfo) is { } item)
		{
			item.IsPinned = !item.IsPinned;
			if (item.IsPinned)
			{
				UnPinnedTabs.Remove(item);
				PinnedTabs.Add(item);
			}
			else
			{
				UnPinnedTabs.Add(item);
				PinnedTabs.Remove(item);
			}

			this.RaisePropertyChanged(nameof(IsPinnedTabVisible));
		}
	}

	public async Task CloseOtherTabs(TabInfo tabInfo)
	{
		if (tabInfo == null)
			return;

		// Snapshot, because CloseTab removes from Tabs during the loop; tabs whose close is
		// cancelled stay open.
		foreach (var item in Tabs.Where(e => e != tabInfo).ToList())
		{
			await CloseTab(item);
		}

		SelectTab(tabInfo);
	}

	public async Task CloseAllTabs()
	{
		foreach (var item in Tabs.ToList())
		{
			await CloseTab(item);
		}
	}

	public void OpenPath(TabInfo tabInfo)
	{
		if (MainWindow != null)
		{
			MainWindow.OpenFolder(Path.GetDirectoryName(tabInfo.FullFileName));
		}
	}

	public void OpenPathInExplorer(TabInfo tabInfo)
	{
		// 启动资源管理器
		if (tabInfo != null && !string.IsNullOrWhiteSpace(tabInfo.FullFileName) && File.Exists(tabInfo.FullFileName))
		{
			// The /select switch makes Explorer open the folder with the file highlighted.
			var argument = "/select, " + tabInfo.FullFileName;
			Process.Start(new ProcessStartInfo("explorer.exe", argument) { UseShellExecute = true, WorkingDirectory = AppContext.BaseDirectory });
		}
	}

	public void AddToFavorite(TabInfo tabInfo)
	{
		if (!string.IsNullOrWhiteSpace(tabInfo.FullFileName))
		{
			WriterConfig.Instance.HistoryViewModel.AddFavorite(tabInfo.FullFileName);
		}
	}

	public async Task OpenInNewWindow(TabInfo tabInfo)
	{
		// If the user cancels or saving fails, no new process starts; otherwise the path read next
		// reflects any Save As.
		if (!await CloseTab(tabInfo))
			return;

		var fileName = tabInfo.FullFileName;
		var startInfo = new ProcessStartInfo
		{
			FileName = Process.GetCurrentProcess().MainModule?.FileName,
			UseShellExecute = false,
		};
		// ArgumentList passes the path as one argument even if it contains spaces.
		startInfo.ArgumentList.Add(fileName);
		startInfo.ArgumentList.Add(App.ArgNewWindow);
		try
		{
			Process.Start(startInfo);
		}
		catch (Exception e)
		{
			// Launch failures are only written to the console.
			Console.WriteLine("ERROR: " + e.Message);
		}
	}

	public void CopyFullPath(TabInfo tabInfo)
	{
		if (tabInfo?.FullFileName is not { } s)
			return;

		// The clipboard write is not awaited.
		TopLevel.GetTopLevel(EditorArea)?.Clipboard?.SetTextAsync(s);
	}

	public TabInfo GetTabInfo(string fullFileName)
	{
		if (fullFileName == null) return null;

		// Exact, case-sensitive match; the first matching tab wins.
		return Tabs.FirstOrDefault(e => e.FullFileName == fullFileName);
	}

	public void SelectTab(TabInfo tabInfo)
	{
		if (tabInfo == null) return;

		foreach (var item in Tabs)
		{
			if (item == tabInfo)
			{
				item.IsSelected = true;
			}
			else
			{
				item.IsSelected = false;
			}
		}
		SelectedItem = tabInfo;
	}
}
