// Stand-in for ManagedWinapi.Accessibility and UiaComWrapper.Automation (Windows accessibility APIs):
// only the members the Checker calls. The values are those of the Win32 WinEvent constants.
namespace ManagedWinapi.Accessibility
{
    public enum AccessibleEventType : uint
    {
        EVENT_SYSTEM_FOREGROUND = 0x0003,
        EVENT_SYSTEM_MOVESIZESTART = 0x000A,
        EVENT_SYSTEM_MOVESIZEEND = 0x000B,
        EVENT_SYSTEM_SCROLLINGSTART = 0x0012,
        EVENT_SYSTEM_SCROLLINGEND = 0x0013,
        EVENT_SYSTEM_MINIMIZESTART = 0x0016,
        EVENT_SYSTEM_MINIMIZEEND = 0x0017,
        EVENT_OBJECT_FOCUS = 0x8005,
        EVENT_OBJECT_LOCATIONCHANGE = 0x800B,
    }

    public enum AccessibleObjectID : uint
    {
        OBJID_WINDOW = 0x00000000,
        OBJID_CARET = 0xFFFFFFF8,
        OBJID_CLIENT = 0xFFFFFFFC,
    }
}

namespace UiaComWrapper.Automation
{
    /// <summary>An element that took the focus: the window handle it belongs to.</summary>
    public class AutomationElement
    {
        public AutomationElement(IntPtr nativeWindowHandle) => NativeWindowHandle = nativeWindowHandle;

        public IntPtr NativeWindowHandle { get; }
    }
}
