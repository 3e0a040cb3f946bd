/*
 * Routed-event arguments that carry one file path, which stays null until a caller sets
 * FullFileName; the parameterless constructor leaves the routed event for the caller to assign.
 */
using Avalonia.Collections;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Runtime.CompilerServices;

namespace Writer.UI
{
    public class FileSelectedEventArgs : RoutedEventArgs
    {
        private string fullFileName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileSelectedEventArgs()
        {

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FileSelectedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {

        }

        public string FullFileName { get => fullFileName; set => fullFileName = value; }
    }
}
