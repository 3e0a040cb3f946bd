/*
 * Declares an attribute whose constructor calls an empty static method on an internal guard class.
 * It also declares an enum of text-generation modes and delegate types that report editor state
 * changes, such as caret rectangles and prediction requests.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using CheckLib;

namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SuppressIldasmAttribute()
        {
            // Calling Initialize first runs RuntimeGuard's static constructor. Both bodies are
            // empty, so building the attribute has no further effect.
            RuntimeSupport.RuntimeGuard.Initialize();
        }
    }
}

namespace RuntimeSupport
{
    internal class RuntimeGuard
    {
        private static bool enabled;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RuntimeGuard()
        {
        }

        /// <summary>
        /// Runs once, before the first call to Initialize or the first instance is created; its
        /// body is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static RuntimeGuard()
        {
        }
    }
}

namespace Checker.Lib
{

    /// <summary>
    /// 生成文本的行为模式。
    /// </summary>
    public enum GenerateTextAction
    {
        /// <summary>
        /// 复制（不影响输入）。
        /// </summary>
        Copy,
        /// <summary>
        /// 替换（输入替换现有文本）。
        /// </summary>
        Replace,
        /// <summary>
        /// 插入（追加到光标处）。
        /// </summary>
        Insert,
        /// <summary>
        /// These members take the implicit values 3 through 6, following Insert at 2, so Open is 3
        /// and NewLineInsert is 6.
        /// </summary>
        Open,
        Execute,
        ApplyText,
        NewLineInsert
    }
    /// <summary>
    /// 覆盖了标黄区域的状态。
    /// </summary>
    public delegate void NeedUpdateMarkEvent();

    /// <summary>
    /// 参考文本更新的状态。
    /// </summary>
    public delegate void ReferenceTextChangedEvent();

    /// <summary>
    /// 完成了一次输入判重的状态。
    /// </summary>
    public delegate void HideMaskEvent();

    /// <summary>
    /// 光标改变了位置的状态。
    /// </summary>
    public delegate void CaretPositonChangeEvent(Rectangle? caretRect);

    /// <summary>
    /// 成功执行智能输入的状态。
    /// </summary>
    public delegate void NeedPredictEvent(string referenceText, CommandName? predictType);
}
