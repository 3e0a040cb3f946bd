/*
 * Status-bar control whose button handlers build a fresh context menu on each click, open it above
 * the button, and apply the chosen item to the current editor. The language menu offers hex view,
 * plain text and one entry per TextMate grammar, and each choice goes through
 * EditorArea.SwitchEditorType. The line-ending and encoding menus write straight to
 * Model.CurrentEditorInfo instead. Encoding choices come in open/save pairs: open changes the text
 * encoding and the displayed name, while save calls SaveAsEncoding.
 */
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using EditorCore;
using ReactiveUI;
using TextMateSharp.Grammars;

namespace Writer.UI
{
    public partial class StatusBarControl : UserControl
    {

        /// <summary>
        /// Handlers read CurrentEditorInfo from here when clicked, so a null value turns most
        /// actions into no-ops.
        /// </summary>
        public StatusBarModel Model { get; set; }
        /// <summary>
        /// Every use goes through a null-conditional call, so menu choices do nothing while this is
        /// unset.
        /// </summary>
        public EditorArea EditorArea { get; set; }
        
        public StatusBarControl()
        {
            // Created before InitializeComponent so it already exists when the markup loads.
            Model = new StatusBarModel();
            InitializeComponent();
        }
        
        public void OnLineColumnClick()
        {
        }
        
        public void OnSelectionClick()
        {
        }
        
        public void OnWordCountClick()
        {
        }
        
        public void OnMorePositionInfoClick()
        {
        }
        
        /// <summary>
        /// Flips the mode on each click, so two clicks restore the original state.
        /// </summary>
        public void OnIsInsertModeClick()
        {
            if (Model.CurrentEditorInfo == null)
                return;
            Model.CurrentEditorInfo.IsInsertMode = !Model.CurrentEditorInfo.IsInsertMode;
        }

        public void OnSyntaxLanguageClick()
        {
            if (Model.CurrentEditorInfo == null)
                return;
            // The menu is rebuilt on every click, so the language list is read again each time.
            var contextMenu = new ContextMenu();
            var hexItem = new MenuItem()
            {
                Header = Properties.Resource.HexView,
            };
            hexItem.Click += (s, e) =>
            {
                // A null language argument distinguishes these two entries from the per-language
                // entries below, which pass a grammar.
                EditorArea?.SwitchEditorType(EditorType.HexViewer, null);
            };
            contextMenu.Items.Add(hexItem);
            var textItem = new MenuItem()
            {
                Header = Properties.Resource.PlainText,
            };
            textItem.Click += (s, e) =>
            {
                EditorArea?.SwitchEditorType(EditorType.PlainTextEditor, null);
            };
            contextMenu.Items.Add(textItem);
            var codeItem = new MenuItem
            {
                Header = Properties.Resource.ProgramLanguage,
            };
            contextMenu.Items.Add(codeItem);
            // The registry is used here only to list the available grammars.
            var registryOptions = new RegistryOptions(ThemeName.LightPlus);
            var languages = registryOptions.GetAvailableLanguages();
            foreach (var language in languages)
            {
                // The first alias becomes the label, and a language with no aliases gets a null
                // header.
                var name = language.Aliases.FirstOrDefault();
                var menuItem = new MenuItem()
                {
                    Header = name,
                };
                menuItem.Click += (s, e) =>
                {
                    // The foreach variable is captured per iteration, so each item passes its own
                    // grammar.
                    EditorArea?.SwitchEditorType(EditorType.PlainTextEditor, language);
                };
                codeItem.Items.Add(menuItem);
            }
            // Top placement opens the menu above the button.
            contextMenu.Placement = PlacementMode.Top;
            contextMenu.Open(LanguageButton);
        }

        /// <summary>
        /// Unlike the language menu, this opens even with no editor, so each item checks for null
        /// when clicked.
        /// </summary>
        public void OnLineEndingClick()
        {
            var contextMenu = new ContextMenu();
            var crlfItem = new MenuItem()
            {
                Header = Properties.Resource.ChangeToCRLF,
            };
            var lfItem = new MenuItem()
            {
                Header = Properties.Resource.ChangeToLF,
            };
            var crItem = new MenuItem()
            {
                Header = Properties.Resource.ChangeToCR,
            };
            crlfItem.Click += (s, e) =>
            {
                if (Model.CurrentEditorInfo == null)
                    return;
                Model.CurrentEditorInfo.LineEnding = LineEnding.CRLF;
            };
            lfItem.Click += (s, e) =>
            {
                if (Model.CurrentEditorInfo == null)
                    return;
                Model.CurrentEditorInfo.LineEnding = LineEnding.LF;
            };
            crItem.Click += (s, e) =>
            {
                if (Model.CurrentEditorInfo == null)
                    return;
                Model.CurrentEditorInfo.LineEnding = LineEnding.CR;
            };
            contextMenu.Items.Add(crlfItem);
            contextMenu.Items.Add(lfItem);
            contextMenu.Items.Add(crItem);
            contextMenu.Placement = PlacementMode.Top;
            contextMenu.Open(LineEndingButton);
        }
        
        public void OnEncodingClick()
        {
            var contextMenu = new ContextMenu();
            var openWithEncodingItem = new MenuItem()
            {
                Header = Properties.Resource.OpenWithEncoding,
            };
            var saveWithEncodingItem = new MenuItem()
            {
                Header = Properties.Resource.SaveWithEncoding,
            };
            // Makes the legacy code pages available so they appear in the list below.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Converts each EncodingInfo to an Encoding by name and sorts the results by display
            // name.
            var encodings = Encoding.GetEncodings().Select(e => Encoding.GetEncoding(e.Name))
                .OrderBy(e => e.EncodingName);

            // Both UTF-8 variants are added first with fixed labels: one without a byte-order mark
            // and one with it.
            AddEncodingMenuItem(openWithEncodingItem, saveWithEncodingItem, new UTF8Encoding(false), "UTF-8");
            AddEncodingMenuItem(openWithEncodingItem, saveWithEncodingItem, new UTF8Encoding(true), "UTF-8 BOM");
            openWithEncodingItem.Items.Add(new Separator());
            saveWithEncodingItem.Items.Add(new Separator());
            foreach (var encoding in encodings)
            {
                // Skips UTF-8 encodings from the general list because both variants are already
                // pinned above the separator.
                if (encoding is UTF8Encoding)
                {
                    continue;
                }
                AddEncodingMenuItem(openWithEncodingItem, saveWithEncodingItem, encoding);
            }
            contextMenu.Items.Add(openWithEncodingItem);
            contextMenu.Items.Add(saveWithEncodingItem);
            contextMenu.Placement = PlacementMode.Top;
            contextMenu.Open(EncodingButton);
        }

        /// <summary>
        /// Adds a matching entry under both the open and save parents. encodingName overrides the
        /// label, otherwise EncodingName is used: for example, new UTF8Encoding(true) with "UTF-8
        /// BOM" is shown as "UTF-8 BOM".
        /// </summary>
        private void AddEncodingMenuItem(MenuItem open, MenuItem save, Encoding encoding, string encodingName = null)
        {
            var openItem = new MenuItem()
            {
                Header = encodingName ?? encoding.EncodingName,
            };
            openItem.Click += (s, e) =>
            {
                if (Model.CurrentEditorInfo == null)
                    return;
                // The stored name matches the item label, so the status bar shows the same text
                // the user clicked.
                Model.EncodingName = encodingName ?? encoding.EncodingName;
                Model.CurrentEditorInfo.TextEncoding = encoding;
            };
            open.Items.Add(openItem);
            var saveItem = new MenuItem()
            {
                Header = encodingName ?? encoding.EncodingName,
            };
            saveItem.Click += (s, e) =>
            {
                // Saving leaves Model.EncodingName and the editor's TextEncoding unchanged.
                Model.CurrentEditorInfo?.SaveAsEncoding(encoding);
            };
            save.Items.Add(saveItem);
        }
    }
}
