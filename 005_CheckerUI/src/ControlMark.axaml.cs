/*
 * Code-behind that loads its markup and holds an optional MarkModel.
 */
using Avalonia.Controls;
using Checker.Lib;

namespace Checker.UI;

public partial class ControlMark : UserControl
{
    public MarkModel? Model;

    public ControlMark()
    {
        InitializeComponent();
    }
}
