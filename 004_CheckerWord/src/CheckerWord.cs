/*
 * Connects a Word or WPS application's window events to an inspect helper, and supplies static
 * helpers that turn the caret position into ranges and screen rectangles. WordEvent subscribes
 * four window events when RegisterEvent is called. Activate and resize re-show the helper's
 * floating window, selection changes are forwarded, and deactivate does nothing. UnRegisterEvent
 * removes those same handlers from whatever Application holds at that moment, so both calls must
 * see the same instance. WordHelper works through the Word object model and Win32 window
 * enumeration, and its range and geometry helpers log any exception and return null.
 */
using NetOffice.WordApi;
using Checker.Lib;
using Checker.UI;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using Vanara.PInvoke;

namespace CheckerWord
{
  public class WordEvent
  {
    /// <summary>
    /// Changing Application after RegisterEvent means a later UnRegisterEvent detaches from the new
    /// object, and the old object keeps its handlers.
    /// </summary>
    private Application _Application;
    /// <summary>
    /// Gets or sets the application.
    /// </summary>
    /// <value>
    /// The application.
    /// </value>
    public Application Application
    {
      get => _Application;
      set => _Application = value;
    }

    /// <summary>
    /// May be null; every handler uses a null-conditional call, so events then do nothing.
    /// </summary>
    private WordInspectHelper wordInspectHelper;
    /// <summary>
    /// Initializes a new instance of the <see cref="WordEvent"/> class.
    /// </summary>
    /// <param name="application">The application.</param>
    public WordEvent(Application application, WordInspectHelper wordInspectHelper)
    {
      Application = application;
      this.wordInspectHelper = wordInspectHelper;
    }

    /// <summary>
    /// RegisterEvent
    /// </summary>
    public void RegisterEvent()
    {
      // With no application nothing is subscribed, and the error is only logged.
      if (Application == null)
      {
        Logger.Instance.LogError("Application is null");
        return;
      }
      // Calling RegisterEvent twice adds each handler twice, so each event would run its handler
      // twice.
      Application.WindowSelectionChangeEvent += Application_WindowSelectionChangeEvent;

      Application.WindowActivateEvent += Application_WindowActivateEvent;
      Application.WindowDeactivateEvent += Application_WindowDeactivateEvent;
      Application.WindowSizeEvent += Application_WindowSizeEvent;
    }

    /// <summary>
    /// UnRegisterEvent
    /// </summary>
    public void UnRegisterEvent()
    {
      if (Application == null)
      {
        Logger.Instance.LogError("Application is null");
        return;
      }
      Application.WindowSelectionChangeEvent -= Application_WindowSelectionChangeEvent;
      Application.WindowActivateEvent -= Application_WindowActivateEvent;
      Application.WindowDeactivateEvent -= Application_WindowDeactivateEvent;
      Application.WindowSizeEvent -= Application_WindowSizeEvent;
    }

    private void Application_WindowSizeEvent(Document Doc, Window Wn)
    {
      // Exceptions are logged here rather than let out of the event handler.
      try
      {
        wordInspectHelper?.ShowFloatWindow();
      }
      catch(Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
    }

    /// <summary>
    /// Subscribed but empty, so deactivating a window leaves the floating window as it is.
    /// </summary>
    private void Application_WindowDeactivateEvent(Document Doc, Window Wn)
    {
    }

    private void Application_WindowActivateEvent(Document Doc, Window Wn)
    {
      try
      {
        wordInspectHelper?.ShowFloatWindow();
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
    }
    private void Application_WindowSelectionChangeEvent(Selection Sel)
    {
      try
      {
        wordInspectHelper?.Application_WindowSelectionChangeEvent(Sel);
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
    }
    
  }

  public static class WordHelper
  {
    /// <summary>
    /// WordEditorClassName
    /// </summary>
    public const string WordEditorClassName= "_WwG";

    /// <summary>
    /// IsWPS
    /// </summary>
    public static bool IsWPS()
    {
      // Matches by the lowercased process name, so "WPS" becomes "wps" and returns true, while
      // "WINWORD" returns false; a failure also yields false.
      try
      {
        string processName = Process.GetCurrentProcess().ProcessName;
        processName = processName.ToLower();
        if(processName.Contains("wps") || processName.Contains("kwps"))
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }return false;
    }



    /// <summary>
    /// 获取当前光标所在页的 Range
    /// </summary>
    /// <param name="wordApp">Word 应用程序对象</param>
    /// <returns>当前页的 Range 对象</returns>
    public static NetOffice.WordApi.Range GetCurrentPage(NetOffice.WordApi.Application wordApp)
    {
      try
      {
        // 获取当前光标位置
        var range = wordApp.Selection.Range;
        // A non-empty selection is returned as is instead of being widened to its page.
        if (!string.IsNullOrEmpty(range.Text))
          return range;
        //获取当前段落在哪一页
        int? currentPageNum = (int?)range.Information(NetOffice.WordApi.Enums.WdInformation.wdActiveEndPageNumber);
        //以上获取页码的方式会错误，下一页的页码是上一页+1，导致错误，改为段落对比页码
        NetOffice.WordApi.Paragraph lastParagraph;
        // Both ends start at the caret's first paragraph and are then pushed outward one paragraph
        // at a time.
        NetOffice.WordApi.Paragraph firstParagraph = lastParagraph = range.Paragraphs[1];
        //前面判断
        for (int i = 0; i < 100; i++)
        {
          // Walks backward at most 100 paragraphs, stopping at the first one whose end lies on
          // another page. A paragraph that starts on the previous page but ends on this one is
          // therefore included.
          NetOffice.WordApi.Paragraph previousParagraph = firstParagraph.Previous();
          if (previousParagraph == null)
            break;
          var text = previousParagraph.Range.Text;
          int? pageNum = (int?)previousParagraph.Range?.Information(NetOffice.WordApi.Enums.WdInformation.wdActiveEndPageNumber);
          // Nullable comparison treats two null page numbers as equal, so the walk continues in
          // that case.
          if (pageNum != currentPageNum)
            break;
          firstParagraph = previousParagraph;
        }
        // Walk forward the same way from the caret's paragraph, at most 100 steps, so
        // lastParagraph becomes the last paragraph ending on that page. A page with more than 100
        // paragraphs on either side is cut short.
        for (int i = 0; i < 100; i++)
        {
          NetOffice.WordApi.Paragraph nextParagraph = lastParagraph.Next();//向后遍历段落
          if (nextParagraph == null)
            break;
          int? pageNum = (int?)nextParagraph.Range?.Information(NetOffice.WordApi.Enums.WdInformation.wdActiveEndPageNumber);//获取段落结束位置对应页码
          if (pageNum != currentPageNum)//如果段落结束页码与当前页不同
            break;
          lastParagraph = nextParagraph;
        }
        // The result spans from the first paragraph's start to the last paragraph's end; for
        // example, starts 1200 and ends 3400 give Range(1200, 3400).
        if (firstParagraph == null || firstParagraph.Range == null || lastParagraph.Range == null)
          return null;
        else
          return range.Document.Range(firstParagraph.Range.Start, lastParagraph.Range.End);
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
      return null;
    }

    /// <summary>
    /// 获取当前段落范围（坐标位置用）
    /// </summary>
    public static NetOffice.WordApi.Range GetSelectedParagraphText(NetOffice.WordApi.Application wordApp)
    {
      try
      {
        // 获取当前光标位置
        var range = wordApp.Selection.Range;
        if (!string.IsNullOrEmpty(range.Text))
          return range;
        // Paragraphs is 1-based, so the count check must come before index 1 is read.
        if (range.Paragraphs.Count <= 0)
          return null;
        return range.Paragraphs[1].Range;
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
      return null;
    }

    

    /// <summary>
    /// Unlike GetSelectedParagraphText, this always measures the caret's whole first paragraph,
    /// even when text is selected.
    /// </summary>
    public static Rectangle? GetSelectedParagraphRectangle(NetOffice.WordApi.Application wordApp)
    {
      try
      {
        int _left = 0, _top = 0, _width = 0, _height = 0;
        // 获取当前光标位置
        var range = wordApp.Selection.Range;
        var text = range.Text;
        range = range.Paragraphs[1].Range;
        // GetPoint fills the four values with the screen bounding box of the range.
        wordApp.ActiveWindow.GetPoint(ref _left, ref _top, ref _width, ref _height, range);
        return new Rectangle(_left, _top, _width, _height);
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
      return null;
    }

    /// <summary>
    /// Returns only the top-left corner of the selection's box; width and height are dropped.
    /// </summary>
    public static Point? GetCursorPosition(NetOffice.WordApi.Application wordApp)
    {
      try
      {
        int _left = 0, _top = 0, _width = 0, _height = 0;
        // 获取当前光标位置
        var range = wordApp.Selection.Range;
        var start = range.Start;
        var end = range.End;
        wordApp.ActiveWindow.GetPoint(ref _left, ref _top, ref _width, ref _height, range);

        return new Point(_left,_top);
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
      return null;
    }

    /// <summary>
    /// 获取应用程序编辑区的Rect
    /// </summary>
    public static Rectangle? GetWordEditorRect(IntPtr hwnd)
    {
      try
      {
        HWND editorHwnd = HWND.NULL;
        
        //获取子窗口
        User32.EnumChildWindows(hwnd, delegate (HWND childHwnd, IntPtr lParam)
        {
          // Class names longer than the 256-character buffer are cut off and cannot match.
          StringBuilder className = new StringBuilder(256);
          User32.GetClassName(childHwnd, className, className.Capacity);
          if (className.ToString() == WordEditorClassName)
          {
            editorHwnd = childHwnd;
            return false;
          }
          else
            return true;
        }, IntPtr.Zero);
        
        // No matching child window, as in a host without that editor class, gives null.
        if (editorHwnd == HWND.NULL)
          return null;
        // If GetWindowRect fails, execution falls through to the final null.
        if (User32.GetWindowRect(editorHwnd, out var value))
        {
          // RECT edges become origin and size; left 100 and right 900 give a width of 800.
          return new Rectangle(value.left, value.top, value.right - value.left, value.bottom - value.top);
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.LogException(ex);
      }
      return null;
    }
  }
}
