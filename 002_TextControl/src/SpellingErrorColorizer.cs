/*
 * Draws a wavy underline under misspelled text as the editor renders each document line. For each
 * line it asks the shared SpellErrorManager for mark ranges and decorates those ranges. It also
 * registers each decorated element with the manager so that lookups by element work later. Nothing
 * is drawn until TextControlConfig has been assigned, since that setter builds the decoration.
 */
using EditorCore;
using System;
using Avalonia.Media;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;

namespace TextControl {
    /// <summary>
    /// 高亮文本中的错别字
    /// </summary>
    public class SpellingErrorColorizer : DocumentColorizingTransformer {
        /// <summary>
        /// Used only as a lock object, and it is static, so every colorizer instance shares it.
        /// </summary>
        private static readonly TextEditor objLock = new TextEditor();

        private TextDecorationCollection currentRedWaveLineCollection;

        private TextControlConfig _textControlConfig;

        /// <summary>
        /// 配置文本编辑器的参数
        /// </summary>
        public TextControlConfig TextControlConfig {
            get => _textControlConfig;

            set {
               // The decoration is rebuilt on every assignment, so a color changed inside the same
               // config object is taken up when the config is assigned again.
               {
                    _textControlConfig = value;
                    currentRedWaveLineCollection = new TextDecorationCollection();
                    var redWaveLineDecoration = new TextDecoration() {
                        Stroke = new SolidColorBrush(TextControlConfig?.SpellErrorStrokeColor ?? Color.FromArgb(200, 255, 0, 0), 1),
                        StrokeThicknessUnit = TextDecorationUnit.FontRecommended,
                        StrokeThickness = 5,
                        StrokeOffset = 2,
                        StrokeOffsetUnit = TextDecorationUnit.Pixel
                    };
                    currentRedWaveLineCollection.Add(redWaveLineDecoration);
                }
            }
        }

        /// <summary>
        /// Lines are skipped while the decoration is null, which is the case until the config has
        /// been assigned.
        /// </summary>
        protected override void ColorizeLine(DocumentLine line) {
            if (currentRedWaveLineCollection == null) { 
                return;
            }


            lock (objLock) {
                try {
                    var lineText = CurrentContext.Document.GetText(line);
                    // Mark positions are relative to the line's start.
                    var checkResultMarks = SpellErrorManager.Instance.ContainSpellError(lineText);
                    foreach (var item in checkResultMarks) {
                        if (item.CheckResultModel != null) {
                            // Adding line.Offset turns line-relative positions into the document
                            // offsets that ChangeLinePart expects.
                            ChangeLinePart(line.Offset + item.IndexBegin, line.Offset + item.IndexEnd, (element) => {
                                element.TextRunProperties.SetTextDecorations(currentRedWaveLineCollection);
                                // Recording the element lets GetCheckResult and RemoveSpellError
                                // find its result later.
                                SpellErrorManager.Instance.AddSpellErrorMap(element, item.CheckResultModel);
                            });
                        }
                    }
                } catch(Exception ex) {
                    // Exceptions are written to the trace and not rethrown, so rendering goes on
                    // past a failing line.
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            }
        }
    }
}
