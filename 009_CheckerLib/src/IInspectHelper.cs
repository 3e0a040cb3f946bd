/*
 * Defines a base for per-window text inspectors: subclasses override the virtual hooks to claim a
 * window handle, read the caret position and reference text, and build or resolve marks. The
 * protected Trigger methods pass results on as events. Every trigger is suppressed until
 * HandledHwnd is nonzero. Mark-update requests from all instances go through one shared debounce
 * timer, which raises the static NeedUpdateMark event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using CheckLib;
using ManagedWinapi.Accessibility;
using UiaComWrapper.Automation;
using Timer = System.Timers.Timer;

namespace Checker.Lib
{
  public class IInspectHelper
  {
    public event CaretPositonChangeEvent? CaretPositonChanged = null;

    /// <summary>
    /// Shared by all instances and created only by the first constructor, so the update requests of
    /// every helper debounce against one another.
    /// </summary>
    static Timer? needUpdateMarkTimer = null;

    public static event NeedUpdateMarkEvent? NeedUpdateMark = null;

    public event HideMaskEvent? HideMask = null;

    public event NeedPredictEvent? NeedPredict = null;

    public event ReferenceTextChangedEvent? ReferenceTextChanged = null;

    public int PredictReferenceTextMinLength { get; set; } = 10;

    public int PredictReferenceTextMaxLength { get; set; } = 300;

    public bool PredictRefrencePrevParagraph { get; set; } = true;

    public List<CommandName> NeedPredictType { get; set; } = new List<CommandName>() { CommandName.PredictPart, CommandName.PredictSentence, CommandName.PredictParagraph };

    private Timer caretPositonChangedDelayProcessTimer;

    /// <summary>
    /// The last caret rectangle passed to TriggerCaretPositonChanged; it is null until then, and it
    /// is reused when the delay timer fires.
    /// </summary>
    private Rectangle? prevCaretPositon = null;

    /// <summary>
    /// A nonzero value means this helper has taken a window; IsHandled and every Trigger method
    /// depend on it.
    /// </summary>
    public IntPtr HandledHwnd { get; set; } = IntPtr.Zero;

    public IInspectHelper()
    {
      if (needUpdateMarkTimer == null)
      {
        // One-shot 100 ms timer: because AutoReset is false, each Start yields at most one
        // NeedUpdateMark call, raised on a thread-pool thread rather than on the caller's thread.
        needUpdateMarkTimer = new Timer(100);
        needUpdateMarkTimer.Elapsed += (sender, e) => 
        {
          NeedUpdateMark?.Invoke();
        };
        needUpdateMarkTimer.AutoReset = false;
      }
      // Per-instance one-shot timer that, when it elapses, raises CaretPositonChanged again with
      // the stored caret rectangle.
      caretPositonChangedDelayProcessTimer = new Timer(100);
      caretPositonChangedDelayProcessTimer.Elapsed += OnCaretPositonDetectTimerElapsed;
      caretPositonChangedDelayProcessTimer.AutoReset = false;
    }

    /// <summary>
    /// 处理窗口消息
    /// </summary>
    /// <param name="hwnd"></param>
    /// <returns>
    /// <para>true: 表示可以处理这个窗口</para>
    /// <para>false: 暂时不能处理这个窗口</para>
    /// </returns>
    public virtual bool HandleHwnd(IntPtr hwnd)
    {
      return false;
    }

    public bool IsHandled()
    {
      return HandledHwnd != IntPtr.Zero;
    }

    public virtual void OnScrollEventOccurred(IntPtr hwndEvent, AccessibleEventType eventType, AccessibleObjectID objectID)
    {
    }

    public virtual void OnAccessibleEvent(IntPtr hwndEvent, AccessibleEventType eventType, AccessibleObjectID objectID)
    {
    }

    public virtual void OnFocusChanged(AutomationElement element)
    {
    }

    public virtual bool CanHandle(IntPtr hwndEvent)
    {
      // 检查事件类型是否支持，如果支持，返回 true，否则返回 false。
      return false;
    }

    protected void TriggerNeedPredict(string referenceText, CommandName? predictType)
    {
      if (!IsHandled()) { return; } // 这个窗口没处理过
      NeedPredict?.Invoke(referenceText, predictType);
    }

    protected void TriggerHideMask()
    {
      if (!IsHandled()) { return; } // 这个窗口没处理过
      HideMask?.Invoke();
    }

    protected void TriggerNeedUpdateMark()
    {
      if (!IsHandled()) { return; } // 这个窗口没处理过
      if (needUpdateMarkTimer == null) { return; }
      // Stop then Start restarts the 100 ms countdown, so a burst of calls at 0, 50 and 120 ms
      // produces a single NeedUpdateMark at about 220 ms.
      needUpdateMarkTimer?.Stop();
      needUpdateMarkTimer?.Start();
    }

    protected void TriggerCaretPositonChanged(Rectangle? caretRect)
    {
      if (!IsHandled()) { return; } // 这个窗口没处理过
      // Stored before raising, so the delay timer can later repeat the same rectangle, null
      // included.
      prevCaretPositon = caretRect;
      CaretPositonChanged?.Invoke(prevCaretPositon);
    }

    protected void TriggerReferenceTextChanged()
    {
      if (!IsHandled()) { return; } // 这个窗口没处理过
      ReferenceTextChanged?.Invoke();
    }

    public virtual void OnCaretPositonChangedFromEvent(Rectangle? caretRect)
    {
    }

    /// <summary>
    /// The base versions of these hooks do nothing and answer false, empty or null; a subclass
    /// supplies the real behaviour.
    /// </summary>
    public virtual void UpdateMarkModel(List<MarkModel> markModels)
    {
    }

    public virtual List<MarkModel> CreateMarkModel(AllCheckResult allCheckResult)
    {
      return new List<MarkModel>();
    }

    public virtual bool CheckAccept(MarkModel markModel)
    {
      return false;
    }

    public virtual bool CheckReject(MarkModel markModel)
    {
      return false;
    }

    public virtual string GetCheckText()
    {
      return "";
    }

    public virtual string GetCheckTooltip()
    {
      return "";
    }

    public virtual string? GetReferenceText()
    {
      return null;
    }

    public virtual void DoGenerateTextAction(GenerateTextAction action, string generatedText, bool isHtml)
    {

    }

    public virtual Rectangle? GetCaretPosition()
    {
      return null;
    }

    /// <summary>
    /// Runs on a thread-pool thread and skips the IsHandled check, passing null if no caret
    /// position was ever recorded.
    /// </summary>
    private void OnCaretPositonDetectTimerElapsed(object? sender, ElapsedEventArgs e)
    {
      CaretPositonChanged?.Invoke(prevCaretPositon);
    }
  }
}
