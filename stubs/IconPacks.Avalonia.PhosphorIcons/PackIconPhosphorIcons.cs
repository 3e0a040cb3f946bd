// Stand-in for IconPacks.Avalonia.PhosphorIcons: an icon control drawing the plainest outline of each
// kind the Writer uses, in its Foreground, scaled to its size (16 x 16 by default).
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Metadata;

[assembly: XmlnsDefinition("https://github.com/MahApps/IconPacks.Avalonia", "IconPacks.Avalonia.PhosphorIcons")]

namespace IconPacks.Avalonia.PhosphorIcons
{
    public enum PackIconPhosphorIconsKind { CornersIn, CornersOut, File, Folder, FolderOpen, Star, StarFill, Trash }

    public class PackIconPhosphorIcons : TemplatedControl
    {
        private const string StarPath = "M8,1 L10,6 L15,6 L11,9.5 L12.5,15 L8,11.5 L3.5,15 L5,9.5 L1,6 L6,6 Z";

        /// <summary>
        /// Each kind is a hand-drawn outline on a 16 by 16 grid, not the Phosphor glyph the package
        /// draws, and the enum holds only these eight kinds where the package has many more.
        /// </summary>
        private static readonly Dictionary<PackIconPhosphorIconsKind, string> Paths = new()
        {
            [PackIconPhosphorIconsKind.CornersIn] = "M1,5 H5 V1 M11,1 V5 H15 M15,11 H11 V15 M5,15 V11 H1",
            [PackIconPhosphorIconsKind.CornersOut] = "M1,5 V1 H5 M11,1 H15 V5 M15,11 V15 H11 M5,15 H1 V11",
            [PackIconPhosphorIconsKind.File] = "M3,1 H10 L13,4 V15 H3 Z",
            [PackIconPhosphorIconsKind.Folder] = "M1,3 H6 L8,5 H15 V14 H1 Z",
            [PackIconPhosphorIconsKind.FolderOpen] = "M1,14 V3 H6 L8,5 H13 V7 M1,14 L3,7 H15 L13,14 Z",
            [PackIconPhosphorIconsKind.Star] = StarPath,
            [PackIconPhosphorIconsKind.StarFill] = StarPath,
            [PackIconPhosphorIconsKind.Trash] = "M2,4 H14 M6,4 V2 H10 V4 M4,4 L5,15 H11 L12,4",
        };

        public static readonly StyledProperty<PackIconPhosphorIconsKind> KindProperty =
            AvaloniaProperty.Register<PackIconPhosphorIcons, PackIconPhosphorIconsKind>(nameof(Kind));

        static PackIconPhosphorIcons()
        {
            AffectsRender<PackIconPhosphorIcons>(KindProperty, ForegroundProperty);
        }

        public PackIconPhosphorIconsKind Kind
        {
            get => GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize) => new(16, 16);

        public override void Render(DrawingContext context)
        {
            var size = Math.Min(Bounds.Width, Bounds.Height);
            if (size <= 0)
                return;
            var geometry = Geometry.Parse(Paths[Kind]);
            var scale = size / 16;
            using (context.PushTransform(Matrix.CreateScale(scale, scale) *
                       Matrix.CreateTranslation((Bounds.Width - size) / 2, (Bounds.Height - size) / 2)))
            {
                var brush = Foreground ?? Brushes.Black;
                var filled = Kind == PackIconPhosphorIconsKind.StarFill;
                context.DrawGeometry(filled ? brush : null, new Pen(brush, 1.5 / Math.Max(scale, 0.5)), geometry);
            }
        }
    }
}
