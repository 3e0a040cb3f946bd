/*
 * Holds the editor's display settings as observable properties; each setter notifies listeners
 * through ReactiveUI only when the new value differs from the old one. Members marked JsonProperty
 * are the ones written for Newtonsoft.Json, and DefaultEncoding is kept out of JSON. CopyFrom
 * copies every public read-write property from another instance by reflection. Reset builds a
 * fresh instance, so the field initialisers serve as the single source of defaults. Most switches
 * are nullable booleans, so they can hold null as well as true or false.
 */
using Avalonia.Media;
using Newtonsoft.Json;
using ReactiveUI;
using System.Linq;
using System.Reflection;
using System.Text;

namespace EditorCore
{
    public class TextControlConfig : ReactiveObject
    {
        /// <summary>
        /// Although it is kept out of JSON, CopyFrom still copies it because it has a public getter
        /// and setter, so Reset also puts it back to UTF-8.
        /// </summary>
        [JsonIgnore]
        public Encoding DefaultEncoding { get; set; } = Encoding.UTF8;
        [JsonProperty()]
        public bool? EnableFolding
        {
            get { return _enableFolding; }
            set { this.RaiseAndSetIfChanged(ref _enableFolding, value); }
        }
        private bool? _enableFolding = false;
        [JsonProperty()]
        public bool? EnableLineNumbers
        {
            get { return _enableLineNumbers; }
            set { this.RaiseAndSetIfChanged(ref _enableLineNumbers, value); }
        }
        private bool? _enableLineNumbers = true;
        [JsonProperty()]
        public bool? IsWordWrap
        {
            get { return _isWordWrap; }
            set { this.RaiseAndSetIfChanged(ref _isWordWrap, value); }
        }
        private bool? _isWordWrap = false;

        [JsonProperty()]
        public bool? EnableBookmarks { get { return this._enableBookmarks; } set { this.RaiseAndSetIfChanged(ref this._enableBookmarks, value); } }
        private bool? _enableBookmarks = true;
        [JsonProperty()]
        public bool? EnableScrollPreview
        {
            get
            {
                return this._enableScrollPreview;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._enableScrollPreview, value);
            }
        }
        /// <summary>
        /// Preview is off by default, but its width keeps its own value of 100, so turning preview
        /// on does not require setting a width first.
        /// </summary>
        private bool? _enableScrollPreview = false;
        [JsonProperty()]
        public int ScrollPreviewWidth
        {
            get
            {
                // JSON and CopyFrom both read through this getter, so it gives the kept width
                // whether preview is on or off.
                return this._scrollPreviewWidth;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this._scrollPreviewWidth, value);
            }
        }
        private int _scrollPreviewWidth = 100;

        [JsonProperty()]
        public bool? EnableColumnSelection
        {
            get { return this._enableColumnSelection; }
            set { this.RaiseAndSetIfChanged(ref this._enableColumnSelection, value); }
        }
        private bool? _enableColumnSelection = true;

        [JsonProperty()]
        public bool? HighlightCurrentLine
        {
            get { return this._highlightCurrentLine; }
            set { this.RaiseAndSetIfChanged(ref this._highlightCurrentLine, value); }
        }
        private bool? _highlightCurrentLine = true;
        [JsonProperty()]
        public Color? SelectionColor { get { return this._selectionColor; } set { this.RaiseAndSetIfChanged(ref this._selectionColor, value); } }
        /// <summary>
        /// FromArgb takes alpha first, so the selection uses the same blue as the current-line
        /// colours but is more opaque: 150 of 255 is about 59 percent, against 100 of 255, about 39
        /// percent.
        /// </summary>
        private Color? _selectionColor = Color.FromArgb(150, 150, 198, 235);
        [JsonProperty()]
        public Color? CurrentLineBackgroundColor { get { return this._currentLineBackgroundColor; } set { this.RaiseAndSetIfChanged(ref this._currentLineBackgroundColor, value); } }
        private Color? _currentLineBackgroundColor = Color.FromArgb(100, 150, 198, 235);
        [JsonProperty()]
        public Color? CurrentLineBorderColor { get { return this._currentLineBorderColor; } set { this.RaiseAndSetIfChanged(ref this._currentLineBorderColor, value); } }
        private Color? _currentLineBorderColor = Color.FromArgb(100, 150, 198, 235);
        [JsonProperty()]
        public Color? SpellErrorBackgroundColor { get { return this._spellErrorBackgroundColor; } set { this.RaiseAndSetIfChanged(ref this._spellErrorBackgroundColor, value); } }
        private Color? _spellErrorBackgroundColor = Color.FromArgb(30, 255, 0, 0);
        [JsonProperty()]
        public Color? SpellErrorStrokeColor { get { return this._spellErrorStrokeColor; } set { this.RaiseAndSetIfChanged(ref this._spellErrorStrokeColor, value); } }
        private Color? _spellErrorStrokeColor = Color.FromArgb(200, 255, 0, 0);
        [JsonProperty()]
        public int DefaultFontSize { get { return this._defaultFontSize; } set { this.RaiseAndSetIfChanged(ref this._defaultFontSize, value); } }
        private int _defaultFontSize = 14;
        [JsonProperty()]
        public bool? ShowEndOfLine { get { return this._showEndOfLine; } set { this.RaiseAndSetIfChanged(ref this._showEndOfLine, value); } }
        private bool? _showEndOfLine = false;
        [JsonProperty()]
        public bool? ShowSpaces { get { return this._showSpaces; } set { this.RaiseAndSetIfChanged(ref this._showSpaces, value); } }
        private bool? _showSpaces = false;
        [JsonProperty()]
        public bool? ShowTabs { get { return this._showTabs; } set { this.RaiseAndSetIfChanged(ref this._showTabs, value); } }
        private bool? _showTabs = false;
        [JsonProperty()]
        public bool? ShowBoxForControlCharacters { get { return this._showBoxForControlCharacters; } set { this.RaiseAndSetIfChanged(ref this._showBoxForControlCharacters, value); } }
        private bool? _showBoxForControlCharacters = false;
        /// <summary>
        /// Defaults live only in the field initialisers, and a fresh instance supplies them.
        /// </summary>
        public void Reset()
        {
            // CopyFrom assigns in place, so bindings to this instance stay attached and simply
            // receive change notifications.
            this.CopyFrom(new TextControlConfig());
        }
        public void CopyFrom(TextControlConfig source)
        {
            // A null source leaves every setting unchanged rather than failing.
            if (source == null)
            {
                return;
            }
            // Any public property that has both a getter and a setter is copied without changing
            // this method; the filter skips get-only properties, which SetValue could not assign.
            var targetProps = typeof(TextControlConfig).GetProperties(
                BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.CanRead && p.CanWrite);
            foreach (var prop in targetProps)
            {
                // Each value goes through the public setter, so listeners hear about every
                // property that actually changes; the copy is shallow, and both instances end up
                // sharing the same Encoding object.
                prop.SetValue(this, prop.GetValue(source));
            }
        }
    }
}
