// Stand-in for Avalonia.Labs.Gif: a GIF image control that shows the first frame of the GIF
// (an avares:// resource or a file) the way an Image shows a bitmap; there is no animation.
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace Avalonia.Labs.Gif
{
    public class GifImage : Decorator
    {
        public static readonly StyledProperty<Uri?> SourceProperty = AvaloniaProperty.Register<GifImage, Uri?>(nameof(Source));
        public static readonly StyledProperty<Stretch> StretchProperty = AvaloniaProperty.Register<GifImage, Stretch>(nameof(Stretch), Stretch.Uniform);
        public static readonly StyledProperty<StretchDirection> StretchDirectionProperty =
            AvaloniaProperty.Register<GifImage, StretchDirection>(nameof(StretchDirection), StretchDirection.Both);

        readonly Image image = new();

        public GifImage() => Child = image;

        public Uri? Source { get => GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Stretch Stretch { get => GetValue(StretchProperty); set => SetValue(StretchProperty, value); }
        public StretchDirection StretchDirection { get => GetValue(StretchDirectionProperty); set => SetValue(StretchDirectionProperty, value); }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == SourceProperty)
            {
                (image.Source as IDisposable)?.Dispose();
                image.Source = Load(Source);
            }
            else if (change.Property == StretchProperty)
                image.Stretch = Stretch;
            else if (change.Property == StretchDirectionProperty)
                image.StretchDirection = StretchDirection;
        }

        static Bitmap? Load(Uri? uri)
        {
            if (uri == null)
                return null;
            try
            {
                using var stream = uri.IsAbsoluteUri && uri.IsFile ? File.OpenRead(uri.LocalPath) : AssetLoader.Open(uri);
                return new Bitmap(stream);
            }
            catch (Exception e) when (e is IOException or FileNotFoundException or ArgumentException or InvalidOperationException)
            {
                return null;
            }
        }
    }
}
