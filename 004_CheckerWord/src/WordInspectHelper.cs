/*
 * Links the checker to a running Word instance, or to WPS when IsForWps is set: it finds the
 * application through the process that owns the event window, registers document events, and turns
 * selection changes into prediction, caret and mark requests. Check results are located as
 * document ranges relative to the page range stored by GetCheckText, then mapped to screen
 * rectangles by UpdateMarkModel. Accepted suggestions and generated text are written back through
 * the same application. The scroll flag, the stored page and paragraph ranges and
 * enableSelectionChangeEvent are shared state between the event handlers and these operations, so
 * GetCheckText must run before CreateMarkModel, and GetReferenceText before a Replace.
 */
using System.Diagnostics;
using System.Text;
using Avalonia.Threading;
using Checker.Lib;
using Checker.UI;
using CheckLib;
using ManagedWinapi.Accessibility;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi;
using Vanara.PInvoke;
using Range = NetOffice.WordApi.Range;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;

namespace CheckerWord
{
	/// <summary>
	/// One helper holds at most one cached Word application at a time; most members return early or
	/// do nothing while Application is null.
	/// </summary>
	public class WordInspectHelper : IInspectHelper
	{
		/// <summary>
		/// Null until HandleHwnd finds an instance, and set to null again by ReleaseApplication
		/// when reading ActiveDocument throws.
		/// </summary>
		public Application? Application { get; set; }
		/// <summary>
		/// Mark creation and update run synchronously through this dispatcher; while it is null
		/// they are skipped and CreateMarkModel returns an empty list.
		/// </summary>
		public Dispatcher? ApplicationDispatcher { get; set; }
		/// <summary>
		/// Switches IsInWord's process-name test from "winword" to "wps".
		/// </summary>
		protected virtual bool IsForWps { get; set; }

		/// <summary>
		/// Event registration for the current application; it is unregistered when the application
		/// is released.
		/// </summary>
		private WordEvent? wordEvent;
		/// <summary>
		/// True from the start of a move, scroll or minimize until the matching end, foreground or
		/// focus event; while it is set, UpdateMarkModel hides every mark and location changes
		/// trigger no update.
		/// </summary>
		private bool scroll;
		/// <summary>
		/// One-entry cache for CanHandle: the last window asked about and its answer.
		/// </summary>
		private nint hwndLastCanHandle;
		private bool lastCanHandleResult;
		/// <summary>
		/// Keeps a lookup in HandleHwnd from starting again while one is already running.
		/// </summary>
		private bool isLookingUpApplications;

		public WordInspectHelper()
		{
		}

		public override void OnCaretPositonChangedFromEvent(Rectangle? caretRect)
		{
			if (IsHandled() == false)
				return;
		}

		public override void OnFocusChanged(UiaComWrapper.Automation.AutomationElement element)
		{
			if (IsHandled() == false)
				return;
		}

		/// <summary>
		/// Only the last window is cached, so events A, A, B do two process lookups, and a later A
		/// looks up again. A true that IsInWord returned after an exception is cached the same way.
		/// </summary>
		public override bool CanHandle(IntPtr hwndEvent)
		{
			if (hwndEvent == hwndLastCanHandle)
			{
				return lastCanHandleResult;
			}
			lastCanHandleResult = IsInWord(hwndEvent);
			hwndLastCanHandle = hwndEvent;
			return lastCanHandleResult;
		}

		public override void OnScrollEventOccurred(IntPtr hwndEvent, AccessibleEventType eventType, AccessibleObjectID objectID)
		{
			// Accessibility events can arrive on another thread, so the work is moved to the
			// Avalonia UI thread.
			Dispatcher.UIThread.InvokeAsync(() =>
			{
				if (IsHandled() == false)
					return;

				scroll = false;
				base.TriggerNeedUpdateMark();
			});
		}

		public override void OnAccessibleEvent(IntPtr hwndEvent, AccessibleEventType eventType, AccessibleObjectID objectID)
		{
			Dispatcher.UIThread.InvokeAsync(() => {
				if (IsHandled() == false)
					return;

				// Motion start events set scroll and hide the mask, so marks are not left at old
				// positions while the window moves.
				if (eventType == AccessibleEventType.EVENT_SYSTEM_MOVESIZESTART || eventType == AccessibleEventType.EVENT_SYSTEM_SCROLLINGSTART || eventType == AccessibleEventType.EVENT_SYSTEM_MINIMIZESTART)
				{
					scroll = true;
					TriggerHideMask();
				}
				else
				{
					if (eventType == AccessibleEventType.EVENT_OBJECT_LOCATIONCHANGE)
					{
						// Location changes count only for the handled window and only outside a
						// scroll, so other windows moving or mid-scroll changes cause no refresh.
						if (hwndEvent == HandledHwnd && scroll == false)
							base.TriggerNeedUpdateMark();
					}
					else if (eventType == AccessibleEventType.EVENT_SYSTEM_FOREGROUND || eventType == AccessibleEventType.EVENT_SYSTEM_MOVESIZEEND || eventType == AccessibleEventType.EVENT_SYSTEM_SCROLLINGEND || eventType == AccessibleEventType.EVENT_SYSTEM_MINIMIZEEND || eventType == AccessibleEventType.EVENT_OBJECT_FOCUS)
					{
						// End, foreground and focus events clear the scroll flag set by the start
						// events and ask for new mark positions.
						scroll = false;
						base.TriggerNeedUpdateMark();
					}
				}
			});
		}

		public override bool HandleHwnd(IntPtr hwnd)
		{
			// A zero handle clears HandledHwnd and reports that nothing is handled.
			if (hwnd == IntPtr.Zero)
			{
				base.HandledHwnd = hwnd;
				return false;
			}

			// Reading ActiveDocument is a probe: if the COM call throws, the instance is taken as
			// gone and released, so the lookup below runs again.
			if (this.Application != null)
			{
				try
				{
					_ = this.Application?.ActiveDocument;
				}
				catch (Exception)
				{
					ReleaseApplication(Application);
				}
			}

			//检查激活的Word
            if (this.Application == null && isLookingUpApplications == false)
            {
				try
				{
					isLookingUpApplications = true;
                    var applications = Application.GetActiveInstances();
                    // With no instances, or a null first entry, the method returns false and
                    // HandledHwnd keeps its old value.
                    if (applications == null || applications.Count <= 0 || applications[0] == null)
                    {
						isLookingUpApplications = false;
						return false;
                    }
                    isLookingUpApplications = false;
                    // The first instance whose active window belongs to a matching process is
                    // used. Because IsWordApplication answers true on an exception, an instance
                    // whose window cannot be read is accepted too.
                    foreach (var app in applications)
                    {
                        if (IsWordApplication(app) == false)
                            continue;

                        OnCreateApplication(app);
                        break;
                    }
                }
				catch(Exception ex)
				{
					Logger.Instance.LogException(ex);
				}
				finally
				{
					// Resets the guard on every path, including the early return and exceptions.
					isLookingUpApplications = false;
				}
            }
			// No instance found: false is returned and HandledHwnd is left unchanged.
			if (this.Application == null)
			{
				return false;
			}

			base.HandledHwnd = hwnd;
			return true;
		}

		/// <summary>
		/// Matches through the process that owns the active window; any exception counts as a
		/// match.
		/// </summary>
		public bool IsWordApplication(Application application)
		{
			try
			{
				var appHwnd = application.ActiveWindow.Hwnd;
				return IsInWord(appHwnd);
			}
			catch (Exception ex)
			{
				Logger.Instance.LogException(ex);
				return true;
			}
		}

		/// <summary>
		/// After this, Application and ApplicationDispatcher are null, so the mark methods do
		/// nothing until HandleHwnd finds an instance again.
		/// </summary>
		private void ReleaseApplication(NetOffice.WordApi.Application application)
		{
			ApplicationDispatcher = null!;
			wordEvent?.UnRegisterEvent();
			Application = null!;
		}

		/// <summary>
		/// The dispatcher is set before Application. WordEvent receives both the application and
		/// this helper, and its events are registered at once.
		/// </summary>
		private void OnCreateApplication(NetOffice.WordApi.Application application)
		{
			InitApplicationDispatcher();

			this.Application = application;
			wordEvent = new WordEvent(application, this);
			wordEvent.RegisterEvent();
		}

		private void InitApplicationDispatcher()
		{
			ApplicationDispatcher = Dispatcher.UIThread;

		}

		/// <summary>
		/// Maps the window to its owning process and tests the lower-case process name for a
		/// substring. For example, "WINWORD" becomes "winword" and matches when IsForWps is false.
		/// An empty name gives false. Any exception, such as no process with that id, is logged and
		/// counted as true.
		/// </summary>
		protected virtual bool IsInWord(nint hwndEvent)
		{
			try
			{
				User32.GetWindowThreadProcessId(hwndEvent, out var id);
				var process = Process.GetProcessById((int)id);
				var processName = process?.ProcessName?.ToLower();
				if (string.IsNullOrEmpty(processName) == false)
				{
					if(IsForWps)
					{
						if (processName.Contains("wps"))
							return true;
                    }
					else
					{
						if (processName.Contains("winword"))
							return true;
                    }
                }
			}
			catch(Exception ex)
			{
                Logger.Instance.LogException(ex);
                return true;
			}
			return false;
		}

		public void HideFloatWindow()
		{
			WindowManager.Instance.HideFloatWindow();
		}

		/// <summary>
		/// Places the float window 10 pixels right of the selected paragraph, at the cursor's Y.
		/// With a paragraph Right of 800 and a cursor Y of 300, it shows at (810, 300). The cursor
		/// comes from GetCursorPos, or from Word if that fails. A negative coordinate hides it.
		/// When either value is null, nothing changes.
		/// </summary>
		public void ShowFloatWindow()
		{
			if (this.Application != null)
			{
				if(this.Application?.ActiveWindow?.Visible != true)
				{
					this.HideFloatWindow();
					return;
				}
				var rect = WordHelper.GetSelectedParagraphRectangle(this.Application);
				Point? pos = null;
				if(User32.GetCursorPos(out var p))
				{
					pos = new Point(p.X, p.Y);
				}
				else
				{
					pos = WordHelper.GetCursorPosition(this.Application);
				}
				if (rect != null && pos != null)
				{
					int x = rect.Value.Right + 10;
					int y = pos.Value.Y;
					if (x >= 0 && y >= 0)
					{
						WindowManager.Instance.ShowFloatWindow(new Point(x, y), this.Application.ActiveWindow.Hwnd);
						return;
					}
					HideFloatWindow();
				}
			}
		}

		/// <summary>
		/// While DoGenerateTextAction is editing, enableSelectionChangeEvent is false and this
		/// handler ignores the selection changes its own edits cause. Otherwise it refreshes
		/// reference text, prediction, caret, marks and the float window, in that order.
		/// </summary>
		public virtual void Application_WindowSelectionChangeEvent(Selection selection)
		{
			if (enableSelectionChangeEvent == false)
				return;

			TriggerReferenceTextChanged();
			TriggerNeedPredict(selection);

			TriggerCaretPositonChanged(selection);
			TriggerNeedUpdateMark();
			ShowFloatWindow();
		}

        /// <summary>
        /// Returns the screen rectangle of the current selection range. Unlike the private
        /// TriggerCaretPositonChanged below, it does not catch COM exceptions.
        /// </summary>
        public override Rectangle? GetCaretPosition()
		{
			if (this.Application == null)
				return null;
			var selection = this.Application.ActiveWindow.Selection.Range;
			int left = 0, top = 0, width = 0, height = 0;
            this.Application.ActiveWindow.GetPoint(ref left, ref top, ref width, ref height, selection);
			return new Rectangle(left, top, width, height);
        }

		/// <summary>
		/// Last rectangle reported, so the base event fires only when the caret actually moves.
		/// </summary>
		Rectangle? lastCaretRect = null;
		void TriggerCaretPositonChanged(Selection selection)
		{
			try
			{
                // A selection longer than one character is not treated as a caret, so no position
                // is reported.
                if (selection == null || selection.Range == null || (selection?.Range?.Text?.Length > 1) || this.Application == null)
                    return;
				int left = 0, top = 0, width = 0, height = 0;
                this.Application.ActiveWindow.GetPoint(ref left, ref top, ref width, ref height, selection.Range);
                Rectangle caretRect = new Rectangle(left, top, width, height);
                if (caretRect != lastCaretRect)
                {
                    lastCaretRect = caretRect;
                    base.TriggerCaretPositonChanged(caretRect);
                }
            }
			catch(Exception ex)
			{
				Logger.Instance.LogException(ex);
			}
		}

        /// <summary>
        /// Turned off around DoGenerateTextAction's own edits so the selection handler skips them.
        /// </summary>
        bool enableSelectionChangeEvent = true;
		/// <summary>
		/// Paragraph last read by GetReferenceText.
		/// </summary>
		private Range? rangeSelParagraph;
		/// <summary>
		/// Paragraph captured when a generation started; it is the target of a Replace.
		/// </summary>
		private Range? rangeSent;
		/// <summary>
		/// Page range stored by GetCheckText. Mark creation counts result positions from its Start
		/// and falls back to the current page only when it is null.
		/// </summary>
		private Range? rangeSelPage;

		/// <summary>
		/// Whatever path is taken, the finally block reports text and commandName to the base.
		/// Early returns report null text, with commandName null or already chosen.
		/// </summary>
		void TriggerNeedPredict(Selection? select)
		{
			string? text = null;
			CommandName? commandName = null;
			try
			{
				// Runs only if some prediction type is wanted, the selection is a caret of at most
				// one character, and it sits past the document start.
				var needCheck = NeedPredictType.Count > 0 && !(select == null || select?.Text?.Length > 1 || this.Application == null || select?.Range == null || select?.Range.End <= 0);
				if (needCheck == false)
					return;

				if (select == null || select.Range?.Start == null || select.Range?.End == null)
					return;

				// The range is the single character just before the caret, and the last paragraph
				// containing it is examined.
				var range = this.Application.ActiveDocument.Range(select.Range.End - 1, select.Range.End);
				if (range == null)
					return;
				
				var paragraphsAll = range.Paragraphs;
				if (paragraphsAll == null || paragraphsAll.Count == 0)
					return;
				
				var paragraph = paragraphsAll[paragraphsAll.Count];
				if (paragraph == null)
					return;
				var rangeParagraph = paragraph.Range;
				if (rangeParagraph == null)
					return;
				// The caret must be at the paragraph end or just before its mark. For a paragraph
				// 0..20 with its mark at 19, a caret at 19 gives range 18..19 and 20-1 matches. A
				// caret at 20 gives range 19..20, whose text is the mark.
				if (rangeParagraph.End != range.End && rangeParagraph.End - 1 != range.End)
					return;

				// The default is a partial prediction. A carriage return (Word's paragraph mark)
				// selects paragraph prediction, and a sentence-ending final character selects
				// sentence prediction.
				commandName = CommandName.PredictPart;
				string? endchar = range.Text;
				if(string.IsNullOrEmpty(endchar) == false && endchar == "\x000D")
				{
					commandName = CommandName.PredictParagraph;
				}
				else if(string.IsNullOrEmpty(endchar) == false && Sentence.SentenceEndings.Contains(endchar[endchar.Length - 1]))
				{
					commandName = CommandName.PredictSentence;
                }
				// Sentence prediction falls back to partial when partial is requested. Any type
				// not in NeedPredictType ends the method with text still null.
				if (commandName == CommandName.PredictSentence && NeedPredictType.Contains(CommandName.PredictPart))
					commandName = CommandName.PredictPart;
                if (commandName != null && NeedPredictType.Contains(commandName.Value) == false)
                    return;

                var p = paragraph;
				text = "";
				// Text is gathered backwards from the current paragraph, one paragraph at a time,
				// each earlier paragraph put before the text so far, so it reads in document order.
				// It stops after 10 paragraphs, once the minimum reference length is passed, or
				// after the first paragraph longer than 2 characters when earlier paragraphs are
				// not wanted.
				for(int i = 0; i < 10; i++)//最多检测10个段落
				{
					if (p?.Range == null)
						break;
					string? paragraphText = p?.Range?.Text;
					if (paragraphText == null)
						break;
					text = paragraphText + text;
					if (text.Length > PredictReferenceTextMinLength)
						break;
					if (text.Length > 2 && PredictRefrencePrevParagraph == false)
						break;
					p = p?.Previous();
				}
				// Sentence.GetTextPrev is given the gathered text and
				// PredictReferenceTextMaxLength.
				text = Sentence.GetTextPrev(text, PredictReferenceTextMaxLength);
				return;
            }
			catch(Exception ex)
			{
				Logger.Instance.LogException(ex);
			}
			finally
			{
				TriggerNeedPredict(text, commandName);
			}
		}

    [Obsolete]
	public void UpdateMarkModel1(List<MarkModel> markModels)
		{
			ApplicationDispatcher?.Invoke(() =>
			{
                if (markModels == null || markModels.Count <= 0 || this.Application == null)
					return;

                foreach (var item in markModels)
                {
                    // All marks are hidden first, so every early return below leaves them hidden.
                    item.IsVisible = false;
                }
                if (scroll)
					return;

				NetOffice.WordApi.Window win = this.Application.ActiveWindow;
				NetOffice.WordApi.Document doc = this.Application.ActiveDocument;
				int Zoom = this.Application.ActiveWindow.View.Zoom.Percentage;
                if (win == null || doc == null || win.Visible == false || win.Hwnd == 0)
					return;
				var windowRectOutRegion = WordHelper.GetWordEditorRect(win.Hwnd);

				Range? range = null;
				if (rangeSelPage != null)
				{
					range = rangeSelPage;
				}
				else
				{
					range = WordHelper.GetCurrentPage(this.Application);
				}
				if (range == null)
					return;
				string? pageText = range?.Text;
				bool pageRectInvalid = false;
				//获取整页文字的坐标
				int left = 0, top = 0, width = 0, height = 0;
				win.GetPoint(ref left, ref top, ref width, ref height, range);
				Rectangle pageRect = new Rectangle(left, top, width, height);
				if (width <= 0 || height <= 0)
				{
					pageRectInvalid = true;
				}

				if(windowRectOutRegion != null)
				{
					if (windowRectOutRegion.Value.IntersectsWith(pageRect) == false)
						pageRectInvalid = true;
                }

				foreach (var item in markModels)
				{
					item.IsVisible = false;
					if (pageRectInvalid || item.CheckResult == null || string.IsNullOrEmpty(item.CheckResult.WrongSnippet) || this.Application == null || range == null || string.IsNullOrEmpty(pageText))
					{
						continue;
					}

					var markResult = item.CheckResult;
					int pos = 0;
					// Up to 100 occurrences of the snippet on the page are visited. If the snippet
					// sits at page index 40 with Pos.IndexBegin 105 and PosSnippet.IndexBegin 102,
					// the offset is 3 and the mark starts at range.Start + 43.
					for (int p = 0; p < 100; p++)
					{
						pos = pageText.IndexOf(markResult.WrongSnippet, pos);
                        if (pos < 0)
                            break;
                        int offset = 0;
						if (string.IsNullOrEmpty(markResult.Wrong) == false)//偏移几次，计算错误文字的位置
							offset = (markResult.Pos?.IndexBegin ?? 0) - (markResult.PosSnippet?.IndexBegin ?? 0);
						int startIndex = pos + offset + range.Start;
						int len = markResult.Wrong?.Length > 0 ? markResult.Wrong.Length : markResult.WrongSnippet.Length;
						pos += len;
						var r = this.Application.ActiveDocument.Range(startIndex, startIndex + len);
						if (r == null)
							continue;
						int left1 = 0, top1 = 0, width1 = 0, height1 = 0;
						this.Application.ActiveWindow.GetPoint(ref left1, ref top1, ref width1, ref height1, r);
						//过滤量级相差两个的数据
						if (width1 > 100)
							continue;
                        if (windowRectOutRegion != null)
						{
							var rr = new Rectangle(left1, top1, width1, height1);
                            // A mark is kept if its top-left or bottom-right corner lies inside
                            // the editor rectangle.
                            if (!windowRectOutRegion.Value.Contains(new Point(rr.Left, rr.Top)))
							{
								if (!windowRectOutRegion.Value.Contains(new Point(rr.Right, rr.Bottom)))
								{
									continue;
								}
							}
        				}

						var paragraphs = r.Paragraphs;
						//检查行高
                        if (paragraphs?.Count > 0)
						{
							var paragraphRange = paragraphs[1].Range;
							if(paragraphRange != null)
							{
								int paragraphLeft = 0, paragraphTop = 0, paragraphWidth = 0, paragraphHeight = 0;
								this.Application.ActiveWindow.GetPoint(ref paragraphLeft, ref paragraphTop, ref paragraphWidth, ref paragraphHeight, paragraphRange);
								// If the paragraph bottom is at or above the mark's bottom plus
								// one pixel, the mark is on the last line and its height includes
								// space after. That space is taken off: 13 pixels at Zoom 150
								// gives 19.5, truncated to 19.
								if (paragraphTop + paragraphHeight <= top1 + height1 + 1)
								{ 
									float spaceAfter = r.ParagraphFormat.SpaceAfter;
									float pixels = this.Application.PointsToPixels(spaceAfter);
									pixels = pixels * Zoom / 100;
									height1 -= (int)pixels;
								}
							}
						}

						if (left1 >= 0 && top1 >= 0 && width1 > 0 && height1 > 0)
						{
							item.IsVisible = true;
						}
						item.Left = left1;
						item.Top = top1;
						item.Width = width1;
						item.Height = height1;
						item.MarkData = r;
					}
				}
			});

        }

		/// <summary>
		/// Builds models only, with no positions. Each model holds a document Range in MarkData
		/// that UpdateMarkModel later measures. The list is filled inside a synchronous dispatcher
		/// call.
		/// </summary>
		public override List<MarkModel> CreateMarkModel(AllCheckResult allCheckResult)
		{
			List<MarkModel>? markModels = null;
            ApplicationDispatcher?.Invoke(() =>
			{
				markModels = new List<MarkModel>();
                if (allCheckResult == null || allCheckResult.AllCheckResults == null || allCheckResult?.AllCheckResults.Count <= 0 || this.Application == null)
					return;

				NetOffice.WordApi.Window win = this.Application.ActiveWindow;
				NetOffice.WordApi.Document doc = this.Application.ActiveDocument;
				int Zoom = this.Application.ActiveWindow.View.Zoom.Percentage;
                if (win == null || doc == null || win.Hwnd == 0)
					return;

				Range? range = null;
				if (rangeSelPage != null)
				{
					range = rangeSelPage;
				}
				else
				{
					range = WordHelper.GetCurrentPage(this.Application);
				}
				if (range == null)
					return;

				foreach (var checkResult in allCheckResult.AllCheckResults)
				{
					// Results with no snippet or no wrong text cannot be located and are skipped, as are
					// snippets rejected before (the white list).
					if (string.IsNullOrEmpty(checkResult.WrongSnippet) || string.IsNullOrEmpty(checkResult.Wrong) || CheckLib.Checker.DictManager.Instance.GoodWordDict?.HasWord(checkResult.WrongSnippet) == true)
						continue;
					CreateMarkModel(win, doc, Zoom, range, checkResult, markModels);
                }
            });
            if (markModels == null)
				return new List<MarkModel>();
			return markModels;
        }

		/// <summary>
		/// Each result is searched only where the server placed it, using a window exactly as long
		/// as the snippet. The search is case-insensitive, forward and stops at the window's end.
		/// On success, Find moves snippetRange onto the match.
		/// </summary>
		void CreateMarkModel(Window win, Document doc, int Zoom, Range range, CheckResult? markResult, List<MarkModel> markModels)
		{
			if (this.Application == null || markResult == null || string.IsNullOrEmpty(markResult.Wrong))
				return;
			// Only the place the server reported (PosSnippet, counted from the start of the checked
			// text) is searched, so the same snippet elsewhere on the page is not marked.
			int startFind = range.Start + (markResult.PosSnippet?.IndexBegin ?? 0);
			int endFind = startFind + markResult.WrongSnippet.Length;
			// endFind is not advanced, so after a match the next window runs from the match end to
			// the old endFind. At most 100 passes are made, and an exception is logged and stops
			// the search.
			for (int p = 0; p < 100; p++)
			{
				try
				{
					var snippetRange = doc.Range(startFind, endFind);
					//通过Range限制查找的范围
					bool findResult = snippetRange?.Find.Execute(markResult.WrongSnippet, false, false, false, false, false, true, WdFindWrap.wdFindStop, false, Type.Missing, WdReplace.wdReplaceNone, false, false, false, false) == true;
					if (findResult == false)
						break;
					if (snippetRange == null || snippetRange.Start < 0)
						break;
					// The wrong text sits inside the snippet. With range.Start 1000,
					// PosSnippet.IndexBegin 102 and Pos.IndexBegin 105, the search starts at 1102,
					// and a match there gives a mark of 1105 to 1105 plus the length of Wrong.
					int offset = (markResult.Pos?.IndexBegin ?? 0) - (markResult.PosSnippet?.IndexBegin ?? 0);
					int startIndex = snippetRange.Start + offset;
					int len = markResult.Wrong?.Length > 0 ? markResult.Wrong.Length : markResult.WrongSnippet.Length;
					var r = doc.Range(startIndex, startIndex + len);
					startFind = snippetRange.End;//下次的查找的开始位置
					if (r == null)
						continue;

					var model = new MarkModel();
					model.CheckResult = markResult;
					model.IsVisible = false;
					model.IsEnabled = true;
					model.MarkData = r;
					markModels.Add(model);
				}
				catch(Exception ex)
				{
					Logger.Instance.LogException(ex);
					break;
				}
			}
		}

		/// <summary>
		/// Recomputes screen positions from each model's stored Range. While scrolling, or when the
		/// page rectangle is empty or lies outside the editor, every mark stays hidden. An error on
		/// one item is logged and leaves only that item hidden.
		/// </summary>
		public override void UpdateMarkModel(List<MarkModel> markModels)
		{
			ApplicationDispatcher?.Invoke(() => {

				if(markModels == null || markModels.Count <= 0 || this.Application == null)
					return;

                foreach (var item in markModels)
                {
                    item.IsVisible = false;
                }
                if (scroll)
					return;

				Window win = this.Application.ActiveWindow;
				Document doc = this.Application.ActiveDocument;
				int Zoom = this.Application.ActiveWindow.View.Zoom.Percentage;
                if (win == null || doc == null || win.Visible == false || win.Hwnd == 0)
					return;
				var windowRectOutRegion = WordHelper.GetWordEditorRect(win.Hwnd);

				Range? range = null;
				if (rangeSelPage != null)
				{
					range = rangeSelPage;
				}
				else
				{
					range = WordHelper.GetCurrentPage(this.Application);
				}
				if (range == null)
					return;
				bool pageRectInvalid = false;
				//获取整页文字的坐标
				int left = 0, top = 0, width = 0, height = 0;
				win.GetPoint(ref left, ref top, ref width, ref height, range);
				Rectangle pageRect = new Rectangle(left, top, width, height);
				if (width <= 0 || height <= 0)
				{
					pageRectInvalid = true;
				}

				if (windowRectOutRegion != null)
				{
					if (windowRectOutRegion.Value.IntersectsWith(pageRect) == false)
						pageRectInvalid = true;
				}
				if (pageRectInvalid)
					return;

				foreach (var item in markModels)
				{
					try
					{
						Range? r = item.MarkData as Range;
						if (r == null)
							continue;
						//获取标记文字的坐标
						int left1 = 0, top1 = 0, width1 = 0, height1 = 0;
						win.GetPoint(ref left1, ref top1, ref width1, ref height1, r);
						//过滤量级相差两个的数据
						if (width1 > 100)
							continue;
						if (windowRectOutRegion != null)
						{
							var rr = new Rectangle(left1, top1, width1, height1);
							if (!windowRectOutRegion.Value.Contains(new Point(rr.Left, rr.Top)))
							{
								if (!windowRectOutRegion.Value.Contains(new Point(rr.Right, rr.Bottom)))
								{
									continue;
								}
							}
						}

						//检查行高
						var paragraphs = r.Paragraphs;
						if (paragraphs?.Count > 0)
						{
							var paragraphRange = paragraphs[1].Range;
							if (paragraphRange != null)
							{
								int paragraphLeft = 0, paragraphTop = 0, paragraphWidth = 0, paragraphHeight = 0;
								this.Application.ActiveWindow.GetPoint(ref paragraphLeft, ref paragraphTop, ref paragraphWidth, ref paragraphHeight, paragraphRange);
								if (paragraphTop + paragraphHeight <= top1 + height1 + 1)
								{ 
									float spaceAfter = r.ParagraphFormat.SpaceAfter;
									float pixels = this.Application.PointsToPixels(spaceAfter);
									pixels = pixels * Zoom / 100;
									height1 -= (int)pixels;
								}
							}
						}

						// Left, Top, Width and Height are stored even when IsVisible stays false,
						// but only for items that passed the filters above.
						if (left1 >= 0 && top1 >= 0 && width1 > 0 && height1 > 0)
						{
							item.IsVisible = true;
						}
						item.Left = left1; item.Top = top1; item.Width = width1; item.Height = height1;
					}
					catch(Exception ex)
					{
						Logger.Instance.LogException(ex);
					}
                }
			});

        }

		/// <summary>
		/// Edits the document at the mark's range and asks for a mark refresh, yet always returns
		/// false. Replace and Insert use the first word of the first suggestion, or an empty
		/// string.
		/// </summary>
		public override bool CheckAccept(MarkModel markModel)
		{
			Range? r = markModel?.MarkData as Range;
			if (r == null || markModel?.CheckResult == null)
			{
				return false;
			}

			bool refreshCheckResultRequired = false;
			if(markModel != null && markModel.CheckResult.ActionType == ActionType.Delete)//删除
			{
				r.Delete();
				refreshCheckResultRequired = true;
			}
			else if(markModel != null && markModel.CheckResult.ActionType == ActionType.Replace)//替换
			{
				r.Text = markModel.CheckResult.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word ?? "";
				refreshCheckResultRequired = true;
			}
			else if(markModel != null && markModel.CheckResult.ActionType == ActionType.Insert)//插入
			{
				// IndexInsert is a document position and becomes an index inside the range text.
				// With Pos.IndexBegin 50, IndexInsert 53 and text "abcdef", the word goes in after
				// "abc". An index past the text's end makes string.Insert throw to the caller.
				var index = markModel.CheckResult.IndexInsert;
				if (index == null || index < markModel.CheckResult.Pos?.IndexBegin)
					return false;
				index = index - markModel.CheckResult.Pos?.IndexBegin;
				if (index == null)
					return false;
				string word = markModel.CheckResult.SuggestList?.FirstOrDefault()?.Words?.FirstOrDefault()?.Word ?? "";
                var txt = r.Text;
                r.Text = txt.Insert(index.Value, word);
                refreshCheckResultRequired = true;
			}
			if (refreshCheckResultRequired)
			{
				TriggerNeedUpdateMark();
			}
			return false;
		}

		/// <summary>
		/// Rejecting leaves the document untouched and returns false.
		/// </summary>
		public override bool CheckReject(MarkModel markModel)
		{
			return false;
		}

        public override string GetCheckTooltip()
		{
			if(this.Application == null)
				return "";
            // An empty selection means the current page is checked. Otherwise the message gives
            // the character count of the selection.
            var text = this.Application.Selection.Range.Text;
            if (string.IsNullOrEmpty(text))
                return "没有选择任何数据,将对当前页做全文检查";
            return $"将对选择中的文字进行全文检查，字数: {text.Length}";
		}

        public override string? GetCheckText()
		{
			if (this.Application == null)
				return null;
            // As a side effect, stores the page range. Results built later count their positions
            // from its Start, so this must run before CreateMarkModel.
            rangeSelPage = WordHelper.GetCurrentPage(this.Application);
			return rangeSelPage?.Text;
        }

        public override string? GetReferenceText()
        {
            if (this.Application == null)
                return null;
            // Read again as a generation starts: the paragraph read before is the reference sent,
            // and Replace puts the generated text over it.
            if (WindowManager.Instance.Model.IsGenerating)
                rangeSent = rangeSelParagraph;
            // rangeSelParagraph is refreshed on every call; rangeSent changes only while a
            // generation is running.
            rangeSelParagraph = WordHelper.GetSelectedParagraphText(this.Application);
			return rangeSelParagraph?.Text;
        }

        /// <summary>
        /// Only five actions are handled. Every edit is wrapped in enableSelectionChangeEvent =
        /// false/true so the selection handler ignores these edits.
        /// </summary>
        public override void DoGenerateTextAction(GenerateTextAction action, string generatedText, bool isHtml)
        {
            try
            {
				if(action != GenerateTextAction.NewLineInsert && action != GenerateTextAction.Insert && action != GenerateTextAction.ApplyText && action != GenerateTextAction.Execute && action != GenerateTextAction.Replace)
					return;
				if (this.Application == null || this.Application.ActiveDocument == null || string.IsNullOrEmpty(generatedText))
					return;
                NetOffice.WordApi.Selection? selection = this.Application.Selection;
                if (selection == null)
                    return;

				if(action == GenerateTextAction.NewLineInsert)
				{
					enableSelectionChangeEvent = false;
					// Collapsing to the end makes the new text go after the selection instead of
					// replacing it.
					selection.Collapse(WdCollapseDirection.wdCollapseEnd);//插入到文本结尾处
					enableSelectionChangeEvent = true;
                }
				else if (action == GenerateTextAction.Replace && rangeSent != null)
				{
					// The reference text is replaced; its paragraph mark stays.
					enableSelectionChangeEvent = false;
					if (rangeSent.Text.EndsWith("\r")) rangeSent.End -= 1;
					// Selecting the stored paragraph makes the insert below overwrite it.
					rangeSent.Select();
					enableSelectionChangeEvent = true;
				}

				// HTML fragments without a closing html tag are wrapped in html and body. They are
				// written as UTF-8 to a temp file and inserted with InsertFile, so Word converts
				// the markup into formatted content; the file is deleted afterwards.
				if (isHtml)
				{
					var html = generatedText;
					if(!generatedText.Contains("</html"))
					{
						html = "<html><body>" + generatedText + "</body></html>";
                    }
                    string tempFilePath = Path.GetTempFileName();
                    File.WriteAllText(tempFilePath, html, Encoding.UTF8);
					enableSelectionChangeEvent = false;
                    selection.InsertFile(tempFilePath);
                    enableSelectionChangeEvent = true;
                    File.Delete(tempFilePath);
				}
                else
				{
					enableSelectionChangeEvent = false;
                    // Plain text replaces the selection directly.
                    selection.Text = generatedText;
                    enableSelectionChangeEvent = true;
                }
				// Collapsing leaves the caret after the inserted text.
				selection.Collapse(WdCollapseDirection.wdCollapseEnd);//插入到文本结尾处
            }
            catch(Exception ex)
			{
				Logger.Instance.LogException(ex);
			}
        }
    }
}
