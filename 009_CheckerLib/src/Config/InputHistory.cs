/*
 * Wraps one remembered input string and offers a shortened display form.
 */
using System;

namespace Checker.Lib.Config
{
    public class InputHistory
    {
        private String _Value;
        private int _Limit = 60;

        /// <summary>
        /// JsonIgnore keeps only Value serialized. Strings of 60 or more characters display as
        /// their first 57 characters plus "...".
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        public string? Name => (!string.IsNullOrEmpty(_Value) ? (_Value.Length < _Limit ? _Value : _Value.Substring(0, _Limit - 3) + "...") : null);
        public string Value { get => _Value; set => _Value = value; }
        public InputHistory(string value)
        {
            Value = value;
        }
    }
}
