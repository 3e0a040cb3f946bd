using Avalonia;
using AvaloniaEdit;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Payload.Decoding;
namespace TextControl
{
    public partial class TextBox
    {
        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.0.0")]
        internal global::AvaloniaEdit.TextEditor editor;

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.0.0")]
        internal global::TextControl.ScrollPreview scrollPreview;

        [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.0.0")]
        [ExcludeFromCodeCoverage]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            editor = this.FindNameScope()?.Find<global::AvaloniaEdit.TextEditor>(ResourceStringReader.ReadResourceString(334));
            scrollPreview = this.FindNameScope()?.Find<global::TextControl.ScrollPreview>(ResourceStringReader.ReadResourceString(358));
        }

        static TextBox()
        {
            TextProperty = AvaloniaProperty.Register<TextBox, string>(
                ResourceStringReader.ReadResourceString(388),
                defaultValue: string.Empty,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
            IsFileLoadingProperty = AvaloniaProperty.Register<TextBox, bool>(
                ResourceStringReader.ReadResourceString(400),
                defaultValue: false,
                defaultBindingMode: Avalonia.Data.BindingMode.OneWayToSource);
        }

        public static readonly StyledProperty<bool> IsFileLoadingProperty;
    }
}
