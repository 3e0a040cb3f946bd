/*
 * Shows a paged series of help tips: the constructor fills the tip list, and each page change
 * copies the selected tip into a view model set as the window's data context. Both navigation
 * buttons go through one method that moves and clamps the index and decides which buttons are
 * enabled.
 */
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;
using System.Collections.Generic;
using Avalonia.Interactivity;

namespace Checker.UI;

public partial class WindowTip : Window
{
    private int _pageIndex;  // 当前显示的帮助信息
    private List<TipData> _tips;
    private WindowTipModel _model;

    public WindowTip()
    {
        _tips = new List<TipData>();
        _model = new WindowTipModel();
        this.DataContext = _model;
        RegisterTips();
        InitializeComponent();
    }

    /// <summary>注册提示帮助</summary>
    private void RegisterTips()
    {
        _tips.Add(new TipData()
        {
            Title = Properties.Resource.WindowTip_Title_1,
            Image = new Bitmap(AssetLoader.Open(new Uri("avares://Checker.UI/Assets/anim1.jpg"))),
            GifUri = new Uri($"avares://Checker.UI/Assets/contact.gif")
        });
        _tips.Add(new TipData()
        {
            Title = Properties.Resource.WindowTip_Title_2,
            GifUri = new Uri($"avares://Checker.UI/Assets/contact.gif")
        });

        _pageIndex = -1;  // 置为第一页之前
        // Because the index starts at -1, this forward step lands on index 0, the first tip.
        SetPageIndex(true);  // 刷新页面
    }

    /// <summary>更新页面索引</summary>
    /// <param name="next">是否移动到下一页</param>
    private void SetPageIndex(bool next)
    {
        if (next)
        {
            _pageIndex++;
            if (_pageIndex >= _tips.Count) _pageIndex = _tips.Count;
        }
        else
        {
            _pageIndex--;
            if (_pageIndex < 0) _pageIndex = 0;
        }

        // With two tips, index 0 disables Prev and index 1 (Count - 1) disables Next; the last
        // branch only applies with three or more tips.
        if (_pageIndex == 0)
        {
            _model.IsPrevEnable = false;
            _model.IsNextEnable = true;
        }
        else if (_pageIndex == _tips.Count - 1)
        {
            _model.IsPrevEnable = true;
            _model.IsNextEnable = false;
        }
        else
        {
            _model.IsPrevEnable = true;
            _model.IsNextEnable = true;
        }

        _model.Image = _tips[_pageIndex].Image;
        _model.GifUri = _tips[_pageIndex].GifUri;
        _model.Title = _tips[_pageIndex].Title;
        // The gif shows only when the tip has no still image, so the second tip shows its gif.
        _model.IsGifShowing = _tips[_pageIndex].Image == null;
    }

    private void ButtonNext_OnClick(object? sender, RoutedEventArgs e)
    {
        SetPageIndex(true);
    }

    private void ButtonPrev_OnClick(object? sender, RoutedEventArgs e)
    {
        SetPageIndex(false);
    }
}
