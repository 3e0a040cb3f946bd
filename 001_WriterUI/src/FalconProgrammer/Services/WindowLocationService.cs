/*
 * Saves and restores the main window's placement as nullable integers serialised with
 * Newtonsoft.Json, leaving out the window itself. Update copies position and size only while the
 * window is Normal. For Maximized or FullScreen it records just the state, so the last normal
 * bounds are kept, and a Minimized window changes nothing. Restore does nothing unless MainWindow
 * is set and all five values are present. It also requires the stored top-left corner to lie in
 * some screen's working area.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Threading;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace FalconProgrammer.Services
{
    public class WindowLocationService
    {
        [JsonIgnore]
        public Window? MainWindow { get; set; }

        public int? Left { get; set; }

        public int? Top { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public int? WindowState { get; set; }

        public void Restore()
        {
            if (MainWindow == null)
            {
                return;
            }

            if (Left == null || Top == null || Width == null
                || Height == null || WindowState == null)
            {
                return;
            }

            var position = new PixelPoint(Left.Value, Top.Value);
            var screen = MainWindow?
                .Screens
                .All
                .Where(e => e.WorkingArea.Contains(position))
                .FirstOrDefault();

            if (screen == null)
            {
                return;
            }

            // The corner must also be at least 50 pixels inside the right and bottom edges. For
            // example, with working area X 0 and width 1920, any Left above 1870 skips the
            // restore.
            if (Left.Value > screen.WorkingArea.X + screen.WorkingArea.Width - 50
                    || Top.Value > screen.WorkingArea.Y + screen.WorkingArea.Height - 50)
            {
                return;
            }

            MainWindow.Position = position;
            MainWindow.Width = Width.Value;
            MainWindow.Height = Height.Value;
            // The stored integer comes from Update's cast of the same enum, so casting it back
            // gives the saved state.
            MainWindow.WindowState = (Avalonia.Controls.WindowState)WindowState.Value;
        }

        public void Update()
        {
            if (MainWindow == null)
            {
                return;
            }

            switch (MainWindow.WindowState)
            {
                case Avalonia.Controls.WindowState.Normal:
                    Left = MainWindow.Position.X;
                    Top = MainWindow.Position.Y;
                    Width = (int)MainWindow.Width;
                    Height = (int)MainWindow.Height;
                    WindowState = (int)MainWindow.WindowState;
                    break;
                case Avalonia.Controls.WindowState.Maximized:
                case Avalonia.Controls.WindowState.FullScreen:
                    WindowState = (int)MainWindow.WindowState;
                    break;
                default:
                    break;
            }
        }
    }
}
