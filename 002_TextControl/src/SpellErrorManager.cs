/*
 * Holds the proofreading results for the whole text and maps them onto editor elements.
 * SetAllCheckResult wraps each result in an enabled CheckResultModel. The colorizer calls
 * ContainSpellError for each line to get character ranges to underline, then records each
 * underlined element through AddSpellErrorMap. GetCheckResult, ElementHasError and
 * RemoveSpellError work from that element map and the stroke color. Disabling a model in
 * RemoveSpellError keeps later ContainSpellError calls from marking it again. The colorizer
 * reaches all of this through the shared Instance.
 */
using EditorCore;
using System;
using System.Collections.Generic;
using System.Linq;
using AvaloniaEdit.Rendering;
using CheckLib;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;

namespace TextControl {
    /// <summary>
    /// 标记错别字的
    /// </summary>
    public class SpellErrorManager {
        /// <summary>
        /// 单例
        /// </summary>
        private static SpellErrorManager _instance;
        /// <summary>
        /// Created on first access, then reused, so the colorizer and any other caller share one
        /// set of results and one element map.
        /// </summary>
        public static SpellErrorManager Instance {
            get {
                if (_instance == null) {
                    _instance = new SpellErrorManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// 文本编辑器的配置
        /// </summary>
        public TextControlConfig TextControlConfig { get; set; }

        /// <summary>
        /// 错别字对应的element
        /// </summary>
        public Dictionary<VisualLineElement, CheckResultModel>  SpellErrorMap { get; set; }

        /// <summary>
        /// 所有的结果
        /// </summary>
        private List<CheckResultModel>  _checkResultModels;

        /// <summary>
        /// 校对结果集
        /// </summary>

        private AllCheckResult _allCheckResult;

        /// <summary>
        /// ctor
        /// </summary>
        public SpellErrorManager() {
            SpellErrorMap = new Dictionary<VisualLineElement, CheckResultModel>();
            _checkResultModels = new List<CheckResultModel>();
        }

        /// <summary>
        /// 新的检查结果
        /// </summary>
        /// <param name="allCheckResult"></param>
        public void SetAllCheckResult(AllCheckResult allCheckResult) { 
            _allCheckResult = allCheckResult;
            // Entries for the old results are dropped, because elements in the map point at models
            // from the previous result set.
            SpellErrorMap.Clear();
            _checkResultModels.Clear();
            // A null result set or an empty list leaves the manager with no models, so
            // ContainSpellError returns an empty list.
            if (_allCheckResult?.AllCheckResults?.Count > 0) {
                foreach (var item in _allCheckResult.AllCheckResults) { 
                    _checkResultModels.Add(new CheckResultModel() { CheckResult =  item, IsEnable = true});
                }
            }
        }

        /// <summary>
        /// 查询checkResult
        /// </summary>
        /// <param name="visualLineElement"></param>
        /// <returns></returns>
        public CheckResult GetCheckResult(VisualLineElement visualLineElement) { 
            // Returns null when the element was never recorded by the colorizer, or when the map
            // is empty.
            if (visualLineElement == null || SpellErrorMap == null || SpellErrorMap.Count <= 0) { 
                return null;
            }

            if (SpellErrorMap.TryGetValue(visualLineElement, out var checkResultModel)) { 
                return checkResultModel?.CheckResult;
            }

            return null;

        }

        /// <summary>
        /// 判断字符串是否包含错别字
        /// </summary>
        /// <param name="lineText"></param>
        /// <returns></returns>
        public List<CheckResultMark>  ContainSpellError(string lineText) { 
            List<CheckResultMark> checkResultMarks = new List<CheckResultMark>();

            // The list returned is never null, so the colorizer can loop over it without a check.
            if (_checkResultModels == null || _checkResultModels.Count <= 0) { 
                return checkResultMarks;
            }

            foreach (var item in _checkResultModels) {
                var curCheckResult = item.CheckResult;
                // Models switched off by RemoveSpellError are skipped here, so their underline
                // does not come back when the line is redrawn.
                if (curCheckResult != null && item.IsEnable) {
                    if (!string.IsNullOrEmpty(curCheckResult.WrongSnippet)) {
                        // Only the first match of the snippet in the line is used.
                        var foundIndex = lineText.IndexOf(curCheckResult.WrongSnippet);
                        if (foundIndex >= 0) {
                            // The snippet's match position is shifted by the wrong text's position
                            // minus the snippet's position. For example, a snippet found at 10
                            // with Pos.IndexBegin 25 and PosSnippet.IndexBegin 22 gives 10 + 25 -
                            // 22 = 13.
                            var indexBegin = foundIndex + (curCheckResult.Pos?.IndexBegin ?? 0) - (curCheckResult.PosSnippet?.IndexBegin ?? 0);
                            // With a Wrong of length 2, the range from the example becomes 13 to
                            // 15. If Wrong is null, the sum is null and IndexEnd falls back to 0
                            // in the next line.
                            var indexEnd = indexBegin + (curCheckResult.Wrong?.Length);
                            checkResultMarks.Add(new CheckResultMark() { CheckResultModel = item, IndexBegin = indexBegin, IndexEnd = indexEnd ?? 0 });
                        }
                    }
                }
            }

            return checkResultMarks;
        }

        /// <summary>
        /// 查看是否有错别字
        /// </summary>
        /// <param name="visualLineElement"></param>
        /// <returns></returns>
        public bool ElementHasError(VisualLineElement visualLineElement) { 
            // An element counts as misspelled when any of its decorations has a solid brush in the
            // spell-error color. The fallback color is the same one the colorizer uses when no
            // config is set.
            if (visualLineElement.TextRunProperties.TextDecorations?.Count > 0) { 
                foreach (var decoration in visualLineElement.TextRunProperties.TextDecorations) { 
                    if (decoration.Stroke != null) {
                        if (decoration.Stroke is SolidColorBrush brush) {
                            if(brush.Color == (TextControlConfig?.SpellErrorStrokeColor ?? Color.FromArgb(200, 255, 0, 0))) { 
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="visualLineElement"></param>
        /// <param name="checkResultModel"></param>
        public void AddSpellErrorMap(VisualLineElement visualLineElement, CheckResultModel checkResultModel) { 
            // The indexer overwrites an earlier entry for the same element, so redrawing it keeps
            // only the latest model.
            SpellErrorMap[visualLineElement] = checkResultModel;
        }

        /// <summary>
        /// 移除错别字
        /// </summary>
        public void RemoveSpellError(VisualLineElement visualLineElement) {
            foreach (var decoration in visualLineElement.TextRunProperties.TextDecorations) {
                if (decoration.Stroke is SolidColorBrush brush) {
                    if (brush.Color == (TextControlConfig?.SpellErrorStrokeColor ?? Color.FromArgb(200, 255, 0, 0))) {
                        // Replacing the collection with an empty one removes every decoration on
                        // the element, not only the underline.
                        visualLineElement.TextRunProperties.SetTextDecorations(new TextDecorationCollection());
                        break;
                    }
                }
            }

            if (SpellErrorMap.TryGetValue(visualLineElement, out var checkResultModel)) {
                // Disabling the model stops every later ContainSpellError call from producing a
                // mark for it.
                checkResultModel.IsEnable = false;
                SpellErrorMap.Remove(visualLineElement);
            }
        }
    }
}
