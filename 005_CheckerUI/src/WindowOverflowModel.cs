/*
 * Holds the overlay's mark list and the window's left, top, width and height, each raising change
 * notifications through ReactiveModel. SetMarkModels refills the existing collection instead of
 * assigning a new one, so views bound to it stay attached. A new instance starts with an empty
 * list and a 30×20 size.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Checker.Lib;
using Checker.Lib.Reactive;

namespace Checker.UI;

public class WindowOverflowModel: ReactiveModel
{
    private ObservableCollection<MarkModel>? _markModels;

    /// <summary>
    /// 控件标记
    /// </summary>
    public ObservableCollection<MarkModel>? MarkModels
    {
        get => _markModels;
        set => this.RaiseAndSetIfChanged(ref _markModels, value);
    }

    /// <summary>
    /// Clear raises a reset and each Add raises an add, so bound views follow item by item. The
    /// final PropertyChanged tells listeners of MarkModels to refresh.
    /// </summary>
    public void SetMarkModels(List<MarkModel> markModels)
    {
        _markModels.Clear();
        foreach (var markModel in markModels)
        {
            _markModels.Add(markModel);
        }
        this.RaisePropertyChanged(nameof(MarkModels));
    }

    private double _left;

    /// <summary>
    /// 窗口左边距，对应WPF的Left
    /// </summary>
    public double Left
    {
        get => _left;
        set => this.RaiseAndSetIfChanged(ref _left, value);
    }

    private double _top;
    
    /// <summary>
    /// 窗口上边距，对应WPF的Top
    /// </summary>
    public double Top
    {
        get => _top;
        set => this.RaiseAndSetIfChanged(ref _top, value);
    }
    
    private double _width;
    
    /// <summary>
    /// 窗口宽度，对应WPF的Width
    /// </summary>
    public double Width
    {
        get => _width;
        set => this.RaiseAndSetIfChanged(ref _width, value);
    }
    
    private double _height;

    /// <summary>
    /// 窗口高度，对应WPF的Height
    /// </summary>
    public double Height
    {
        get => _height;
        set => this.RaiseAndSetIfChanged(ref _height, value);
    }

    public WindowOverflowModel()
    {
        // The fields are set directly, so no change notification is raised during construction.
        _markModels = new ObservableCollection<MarkModel>();
        _width = 30;
        _height = 20;
    }
}
