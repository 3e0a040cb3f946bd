/*
 * Holds a tip's title with an optional GIF URI and image, all settable.
 */
using System;
using Avalonia.Media;
using Checker.Lib;
using Semi.Avalonia;
using System.Text.Json;

namespace Checker.UI;

public class TipData
{
    public Uri? GifUri { get; set; }
    public IImage? Image { get; set; }
    public string Title { get; set; }
}
