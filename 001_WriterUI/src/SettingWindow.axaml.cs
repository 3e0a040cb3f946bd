/*
 * Defines a window whose content comes from its matching markup file, which the constructor loads
 * through InitializeComponent; missing-documentation warnings are silenced for this file.
 */
#pragma warning disable 1591

namespace Writer.UI
{
    using CheckLib;
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Media;
    using Avalonia.Threading;
    using Avalonia.Controls.Notifications;
    using Ursa.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Platform.Storage;
    using Avalonia.Controls.Presenters;
    using Avalonia.Layout;
    using Writer;
    
    public partial class SettingWindow : Window
    {
        
        /// <summary>
        /// Passing false skips the markup load, leaving the window without its markup-defined
        /// content.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.0.0")]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
        
        public SettingWindow()
        {
            // Loading here means the window's content exists before anything shows it.
            InitializeComponent(true);
        }
    }
}
