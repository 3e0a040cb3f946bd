// Stand-in for Irihi.Ursa's ToolBar and LoadingContainer, and the Ursa.Themes.Semi theme class
// (the Semi.Avalonia theme beside it does the styling; the stand-in controls need no extra styles).
using System.Globalization;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.VisualTree;

[assembly: XmlnsDefinition("https://irihi.tech/ursa", "Ursa.Controls")]
[assembly: XmlnsDefinition("https://irihi.tech/ursa", "Ursa.Themes.Semi")]
[assembly: XmlnsDefinition("https://irihi.tech/ursa/themes/semi", "Ursa.Themes.Semi")]

namespace Ursa.Controls
{
    /// <summary>Items laid out in a row.</summary>
    public class ToolBar : ItemsControl
    {
        protected override Type StyleKeyOverride => typeof(ItemsControl);

        static ToolBar()
        {
            // Items sit in one plain horizontal row with no overflow handling, unlike Ursa's
            // ToolBar, which can move items that do not fit into an overflow popup.
            ItemsPanelProperty.OverrideDefaultValue<ToolBar>(
                new FuncTemplate<Panel?>(() => new StackPanel { Orientation = Orientation.Horizontal }));
        }
    }

    /// <summary>Shows its content; while IsLoading, a dimming mask with a spinning ring lies over it.</summary>
    public class LoadingContainer : ContentControl
    {
        public static readonly StyledProperty<bool> IsLoadingProperty =
            AvaloniaProperty.Register<LoadingContainer, bool>(nameof(IsLoading));

        public bool IsLoading
        {
            get => GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }

        private static readonly Animation Spin = new()
        {
            Duration = TimeSpan.FromSeconds(1),
            IterationCount = IterationCount.Infinite,
            Children =
            {
                new KeyFrame { Cue = new Cue(0), Setters = { new Setter(RenderTransformProperty, TransformOperations.Parse("rotate(0deg)")) } },
                new KeyFrame { Cue = new Cue(1), Setters = { new Setter(RenderTransformProperty, TransformOperations.Parse("rotate(360deg)")) } },
            }
        };

        private Arc? _ring;
        private Border? _mask;
        private CancellationTokenSource? _spinning;

        public LoadingContainer()
        {
            Template = new FuncControlTemplate<LoadingContainer>((owner, scope) =>
            {
                var presenter = new ContentPresenter
                {
                    Name = "PART_ContentPresenter",
                    [!ContentPresenter.ContentProperty] = owner[!ContentProperty],
                    [!ContentPresenter.ContentTemplateProperty] = owner[!ContentTemplateProperty],
                }.RegisterInNameScope(scope);
                _ring = new Arc
                {
                    Width = 16, Height = 16, StartAngle = 0, SweepAngle = 270, StrokeThickness = 2,
                    Stroke = Brushes.DodgerBlue, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                };
                _mask = new Border { Background = new SolidColorBrush(Colors.White, 0.6), Child = _ring, IsVisible = owner.IsLoading };
                return new Panel { Children = { presenter, _mask } };
            });
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == IsLoadingProperty)
                UpdateSpinning();
        }

        protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnAttachedToVisualTree(e);
            UpdateSpinning();
        }

        protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
        {
            base.OnDetachedFromVisualTree(e);
            _spinning?.Cancel();
            _spinning = null;
        }

        private void UpdateSpinning()
        {
            if (_mask != null)
                _mask.IsVisible = IsLoading;
            if (IsLoading && _spinning == null && _ring != null && this.IsAttachedToVisualTree())
            {
                _spinning = new CancellationTokenSource();
                Spin.RunAsync(_ring, _spinning.Token);
            }
            else if (!IsLoading && _spinning != null)
            {
                _spinning.Cancel();
                _spinning = null;
            }
        }
    }
}

namespace Ursa.Themes.Semi
{
    public class SemiTheme : Styles
    {
        /// <summary>
        /// Locale is only stored in this stub and changes nothing, whereas Ursa's SemiTheme uses it
        /// to pick the language of its resource strings.
        /// </summary>
        public CultureInfo? Locale { get; set; }
    }
}

namespace Ursa.Themes.Semi.Controls
{
    internal static class Namespace { }
}
