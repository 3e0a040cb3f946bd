// Stand-in for Tabalonia's custom theme (see CustomTheme.axaml).
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace Tabalonia.Themes.Custom
{
    public class CustomTheme : Styles
    {
        public CustomTheme() => AvaloniaXamlLoader.Load(this);
    }
}
