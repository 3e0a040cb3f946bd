/*
 * Window that creates its own checker host when constructed and closes that host as soon as the
 * window starts closing.
 */
using Avalonia.Controls;
using Checker.UI;
using System.Text.Json;

namespace CheckerNative;

public partial class MainWindow : Window
{
    CheckerHost? _checkerHost = null;
    public MainWindow()
    {
        InitializeComponent();
        _checkerHost = new CheckerHost();

        this.Closing += (s, e) =>
        {
            _checkerHost.Close();
        };
    }


}
