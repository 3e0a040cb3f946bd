/*
 * Holds the inputs and result of one generate request (reference text, its MD5 field, command
 * name, length, requirement and generated text) as plain settable properties with no validation.
 */
using System;
using CheckLib;

namespace Checker.Lib.API
{
    public class GenerateRequestCache
    {
        private String? _ReferenceText;
        /// <summary>
        /// Nothing here computes this value or checks it against ReferenceText, so callers must
        /// keep the two in step.
        /// </summary>
        private String? _ReferenceTextMD5;
        private CommandName _GenerateCommandName;
        /// <summary>
        /// Nullable, so an unset length stays distinct from a length of zero.
        /// </summary>
        private int? _GenerateTextLength;
        private String? _CommandRequirement;
        private String? _GeneratedText;

        public string? ReferenceText { get => _ReferenceText; set => _ReferenceText = value; }
        public string? ReferenceTextMD5 { get => _ReferenceTextMD5; set => _ReferenceTextMD5 = value; }
        public CheckLib.CommandName GenerateCommandName { get => _GenerateCommandName; set => _GenerateCommandName = value; }
        public int? GenerateTextLength { get => _GenerateTextLength; set => _GenerateTextLength = value; }
        public string? CommandRequirement { get => _CommandRequirement; set => _CommandRequirement = value; }
        public string? GeneratedText { get => _GeneratedText; set => _GeneratedText = value; }
    }
}
