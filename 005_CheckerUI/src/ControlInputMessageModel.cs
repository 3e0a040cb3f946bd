/*
 * A view model for a message-input control that stays in step with the window manager's shared
 * model. The constructor copies the shared command name and subscribes to the model's changes, so
 * the button label, the reference text and the chosen command follow it. Setting ReferenceText
 * also sets a shortened display form and raises a visibility flag. Setting CommandName writes back
 * to the shared model and swaps the placeholder prompt. UpdateReference pulls the reference text
 * from the window manager on demand.
 */
using System;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CheckLib;
using Checker.Lib;
using Checker.Lib.Reactive;
using Vanara.PInvoke;
namespace Checker.UI
{
    public class ControlInputMessageModel : ReactiveModel
    {
        private WindowManagerModel _windowManagerModel;
        public WindowManagerModel WindowManagerModel
        {
            get => _windowManagerModel;
            set => _windowManagerModel = value;
        }
        public ControlInputMessageModel()
        {
            _windowManagerModel = WindowManager.Instance.Model;
            _watching = true;
            // The field is assigned directly, bypassing the CommandName setter, so PlaceholderText
            // stays unset and nothing is raised or written back until the command first changes.
            _commandName = WindowManager.Instance.Model.GenerateCommandName;
            // The reference is re-read whenever IsGenerating flips, and only while Watching is
            // set; the button label follows IsGenerating. A change of GenerateCommandName on the
            // shared model is taken over as this model's CommandName.
            WindowManagerModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == @"IsGenerating")
                {
                    RaisePropertyChanged(nameof(ButtonName));
                    if ( Watching)
                    {
                        UpdateReference();
                    }
                }
                else if (e.PropertyName == @"GenerateCommandName")
                {
                    CommandName = WindowManagerModel.GenerateCommandName;
                }
            };
        }
        public void UpdateReference()
        {
            var refText = WindowManager.Instance.GetReferenceText();
            // The fetch is skipped only when the text equals the stored one and is not null. A
            // null result always goes through the setter, so the short form is reset and
            // IsReferenceTextVisible is raised again.
            if (_referenceText == refText && refText != null)
                return;
            ReferenceText = refText;
            _referenceText = ReferenceText;
        }
        private bool _watching;
        public bool Watching
        {
            get => _watching;
            set => _watching = value;
        }
        private string _placeholderText;
        public string PlaceholderText
        {
            get => _placeholderText;
            set => RaiseAndSetIfChanged(ref _placeholderText, value, @"PlaceholderText");
        }
        private string _referenceText;
        public string ReferenceText
        {
            get => _referenceText;
            set
            {
                RaiseAndSetIfChanged(ref _referenceText, value, @"ReferenceText");
                // The short form is recomputed from every new value, including null.
                ReferenceTextShort = value;
                RaisePropertyChanged(nameof(IsReferenceTextVisible));
            }
        }
        private string _referenceTextShort;
        public string ReferenceTextShort
        {
            get => _referenceTextShort;
            set
            {
                if (value == null)
                {
                    RaiseAndSetIfChanged(ref _referenceTextShort, value, @"ReferenceTextShort");
                    return;
                }
                // For example, "  abcdefghij " trims to 10 characters and becomes "abcde ...
                // fghij(10 字)". A value with 8 or fewer trimmed characters is stored as given,
                // untrimmed, because val is replaced by value.
                var val = value?.Trim();
                if (val?.Length > 8)
                {
                    val = $"{val[new Range(new Index(0), new Index(5))]}{@" ... "}{val[new Range(new Index(val.Length - 5), new Index(0, true))]}({val?.Length} 字)";
                }
                else
                {
                    val = value;
                }
                RaiseAndSetIfChanged(ref _referenceTextShort, val, @"ReferenceTextShort");
            }
        }
        private bool _isReferenceTextButtonsVisible;
        public bool IsReferenceTextButtonsVisible
        {
            get => _isReferenceTextButtonsVisible;
            set => RaiseAndSetIfChanged(ref _isReferenceTextButtonsVisible, value, @"IsReferenceTextButtonsVisible");
        }
        /// <summary>
        /// This is true only when the text has a non-whitespace character. It reads the field, so
        /// it reflects the latest set.
        /// </summary>
        public bool IsReferenceTextVisible => !string.IsNullOrWhiteSpace(_referenceText);
        private CommandName? _commandName;
        public CommandName? CommandName
        {
            get => _commandName;
            set
            {
                if (_commandName == value)
                    return;
                // The shared model is written before this model raises its own change, so other
                // listeners of the window manager model see the new command first. A command taken
                // over from the shared model equals its value there, so writing it back raises nothing.
                WindowManager.Instance.Model.GenerateCommandName = value;
                RaiseAndSetIfChanged(ref _commandName, value, @"CommandName");
                RaisePropertyChanged(nameof(TypeName));
                // Every command other than Generate, including null, gets the question prompt.
                if (value == CheckLib.CommandName.Generate)
                {
                    PlaceholderText = @"想画什么";
                }
                else
                {
                    PlaceholderText = @"有什么想问的？";
                }
            }
        }
        public string TypeName
        {
            get
            {
                // A null command shows a fixed label instead of a command name.
                if (CommandName == null)
                {
                    return @"全部";
                }
                return CommandName.ToString();
            }
        }
        public string ButtonName
        {
            get
            {
                // The label depends only on IsGenerating, which is why the constructor raises
                // ButtonName when that property changes.
                if (WindowManagerModel.IsGenerating)
                    return @"中断";
                return @"发送";
            }
        }
        public void ClearReferenceText()
        {
            // Going through the setter, instead of the field, also clears the short form and
            // raises the visibility change.
            ReferenceText = null;
        }
    }
}
