/*
 * Builds resource objects on demand: path geometries parsed from stored text, and a content
 * presenter whose nested TextBlocks take the templated control's foreground, font size and weight
 * while always being underlined. Each builder ignores its IServiceProvider argument and returns a
 * new object on every call, typed as object.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml
{
    public partial class CompiledResources
    {
        /// <summary>
        /// Each builder parses the text that StringDecoder.Decode returns for its fixed number, and
        /// Geometry.Parse throws if that text is not valid path markup.
        /// </summary>
        private static class GeometryBuilders
        {
            public static object Build_1(IServiceProvider serviceProvider)
            {
                return Geometry.Parse(global::StringDecoding.StringDecoder.Decode(21678));
            }

            public static object Build_2(IServiceProvider serviceProvider)
            {
                return Geometry.Parse(global::StringDecoding.StringDecoder.Decode(10984));
            }

            public static object Build_3(IServiceProvider serviceProvider)
            {
                return Geometry.Parse(global::StringDecoding.StringDecoder.Decode(21820));
            }

            public static object Build_4(IServiceProvider serviceProvider)
            {
                return Geometry.Parse(global::StringDecoding.StringDecoder.Decode(22222));
            }
        }

        private static class TextBlockStylesBuilder
        {
            public static object Build_1(IServiceProvider serviceProvider)
            {
                var presenter = new ContentPresenter();
                // BeginInit marks the presenter as initializing while its binding and styles are
                // attached, and the EndInit call below closes that state.
                presenter.BeginInit();
                // Content comes from the templated parent through a TemplateBinding, so this
                // presenter only shows anything inside a control template.
                presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
                Styles presenterStyles = presenter.Styles;
                Style textBlockStyle = new Style();
                // A null previous selector makes the style match any TextBlock under the
                // presenter, such as one the presenter creates for string content.
                textBlockStyle.Selector = Selectors.OfType(null, typeof(TextBlock));
                textBlockStyle.Add(new Setter
                {
                    Property = TextBlock.ForegroundProperty,
                    Value = new TemplateBinding(TemplatedControl.ForegroundProperty)
                });
                textBlockStyle.Add(new Setter
                {
                    Property = TextBlock.FontSizeProperty,
                    Value = new TemplateBinding(TemplatedControl.FontSizeProperty)
                });
                // The underline is a fixed value, while the other three setters follow the
                // templated parent.
                textBlockStyle.Add(new Setter
                {
                    Property = TextBlock.TextDecorationsProperty,
                    Value = TextDecorations.Underline
                });
                textBlockStyle.Add(new Setter
                {
                    Property = TextBlock.FontWeightProperty,
                    Value = new TemplateBinding(TemplatedControl.FontWeightProperty)
                });
                presenterStyles.Add(textBlockStyle);
                presenter.EndInit();
                return presenter;
            }
        }
    }
}
