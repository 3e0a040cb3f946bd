/*
 * Turns a CheckLib check result into values a correction window can show: a flag for the proposed
 * action, the wrong text, the first suggested word, and the three parts of an insertion. Setting
 * CheckResult caches the insert parts and then raises change notifications for every derived
 * property, so all bindings refresh together. The displayed text goes through FixChars, which
 * replaces line-break and space characters with visible labels.
 */
using CheckLib;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EditorCore
{
    public class WindowActionModel : ReactiveObject
    {
        private List<String> _lstInsert;
        private CheckResult _checkResult;
        public CheckResult CheckResult
        {
            get
            {
                return this._checkResult;
            }
            set
            {
                // The list is cached before any notification goes out, so the Insert properties
                // read the new result; a null result clears the list.
                this._lstInsert = value?.GetInsertText();

                this.RaiseAndSetIfChanged(ref this._checkResult, value);
                // These calls run even when RaiseAndSetIfChanged saw no change, so assigning the
                // same result again still refreshes every binding.
                this.RaisePropertyChanged(nameof(IsReplace));
                this.RaisePropertyChanged(nameof(IsDelete));
                this.RaisePropertyChanged(nameof(IsInsert));
                this.RaisePropertyChanged(nameof(WrongText));
                this.RaisePropertyChanged(nameof(RightText));
                this.RaisePropertyChanged(nameof(InsertPrefixText));
                this.RaisePropertyChanged(nameof(InsertText));
                this.RaisePropertyChanged(nameof(InsertSuffixText));
            }
        }

        /// <summary>
        /// Carriage return and line feed share one label, so a "\r\n" line ending is shown as that
        /// label twice.
        /// </summary>
        public Dictionary<String, String> ReplaceChars { get; set; } = new Dictionary<string, string>
            {
                {"\r","(换行)" },
                {"\n","(换行)" },
                {" ","(空格)" }
            };

        public Boolean IsReplace
        {
            get
            {
                if (this.CheckResult == null)
                {
                    return false;
                }
                else
                {
                    return this.CheckResult.ActionType == ActionType.Replace;
                }
            }
        }
        public Boolean IsDelete
        {
            get
            {
                if (this.CheckResult == null)
                {
                    return false;
                }
                else
                {
                    return this.CheckResult.ActionType == ActionType.Delete;
                }
            }
        }

        public Boolean IsInsert
        {
            get
            {
                if (this.CheckResult == null)
                {
                    return false;
                }
                else
                {
                    return this.CheckResult.ActionType == ActionType.Insert;
                }
            }
        }


        public String WrongText
        {
            get
            {
                return this.FixChars(this.CheckResult?.Wrong);
            }
        }


        public String RightText
        {
            get
            {
                // Only the first word of the first suggestion is used; a null at any step, or an
                // empty list, gives null.
                return this.FixChars(this.CheckResult?.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word);
            }
        }


        public String InsertPrefixText
        {
            get
            {
                // The list is used only when it holds exactly three items; any other count gives
                // null for the prefix, the insert text and the suffix.
                if (this._lstInsert != null && this._lstInsert.Count == 3)
                {
                    return this._lstInsert[0];
                }
                return null;
            }
        }
        public String InsertText
        {
            get
            {
                if (this._lstInsert != null && this._lstInsert.Count == 3)
                {
                    // Only the middle part goes through FixChars; the prefix and suffix are
                    // returned unchanged.
                    return 
                        this.FixChars(this._lstInsert[1])
                        ;
                }
                return null;
            }
        }


        public String InsertSuffixText
        {
            get
            {
                if (this._lstInsert != null && this._lstInsert.Count == 3)
                {
                    return this._lstInsert[2];
                }
                return null;
            }
        }


        public String FixChars(String text)
        {
            if(text == null)
            {
                return null;
            }
            // Every occurrence of each key is replaced in turn, so a space followed by a line feed
            // becomes the space label followed by the line-break label.
            foreach (var keychar in this.ReplaceChars)
            {
                text = text.Replace(keychar.Key, keychar.Value);
            }
            return text;
        }
    }
}
