/*
 * Holds one editor tab's state as a ReactiveUI object whose setters raise change notifications.
 * The attached editor control drives the rest: assigning it copies its EditorInfo, selection
 * toggles its visibility, and Close hides and shuts it. JsonIgnore keeps the control, its info and
 * the check result out of Json.NET serialization, leaving the header, the path and the flags.
 */
using Avalonia.Controls;
using CheckLib;
using EditorCore;
using Newtonsoft.Json;
using ReactiveUI;
using System.IO.Pipes;
using System.Runtime.CompilerServices;

namespace Writer.UI
{
    public class TabInfo : ReactiveObject
    {
        private AllCheckResult allCheckResult;
        private string header;
        private string fullFileName;
        private EditorCoreCtrl editorControl;
        private EditorInfo editorInfo;
        private bool? isSelected;
        private bool isPlannedText;
        private bool isPinned;

        [JsonIgnore]
        public AllCheckResult AllCheckResult { get => allCheckResult; set => allCheckResult = value; }
        [JsonIgnore]
        public EditorCoreCtrl EditorControl
        { get => editorControl;
            set
            {
                this.RaiseAndSetIfChanged(ref editorControl, value);
                // A null control leaves EditorInfo null too, so the two are always replaced
                // together.
                EditorInfo = value?.EditorInfo;
            }
        }
        [JsonIgnore]
        public EditorInfo EditorInfo
        {
            get => editorInfo;
            set => this.RaiseAndSetIfChanged(ref editorInfo, value);
        }
        public string Header { get => header; set => this.RaiseAndSetIfChanged(ref header, value); }
        public string FullFileName
        {
            get => fullFileName;
            set
            {
                // A new path (a save to another file) renames the tab after it.
                if (!string.IsNullOrEmpty(value) && value != fullFileName)
                {
                    // The header changes before the path field is stored, so its notification
                    // fires first; for example, the value "docs/notes.txt" gives the header
                    // "notes.txt".
                    Header = Path.GetFileName(value);
                }
                this.RaiseAndSetIfChanged(ref fullFileName, value);
            }
        }
        public bool? IsSelected 
        {
            get => isSelected; 
            set
            {
                this.RaiseAndSetIfChanged(ref isSelected, value);
                if (EditorControl != null)
                {
                    // A null selection hides the control. With no control attached, the value is
                    // only stored, and a control attached later keeps its own visibility.
                    EditorControl.IsVisible = value ?? false;
                }
            }
        }
        public bool IsPlannedText { get => isPlannedText; set => this.RaiseAndSetIfChanged(ref isPlannedText, value); }
        public bool IsPinned { get => isPinned; set => this.RaiseAndSetIfChanged(ref isPinned, value); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            if (EditorControl != null)
            {
                EditorControl.IsVisible = false;
                EditorControl.CloseEditor();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TabInfo()
        {
            // New tabs start unselected and in planned-text mode, which TabTemplateSelector reads
            // to pick the planned-text template.
            isSelected = false;
            isPlannedText = true;
        }
    }
}
