using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using System;
using Avalonia.Media;

namespace Checker.UI
{
    public class ControlReference : UserControl
    {
        /// <summary>
        /// 清除事件
        /// </summary>
        public event EventHandler ClearReferenceTextEvent;

        /// <summary>
        /// buf
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.0.0")]
        internal Avalonia.Controls.Grid buf;

        /// <summary>
        /// 初始化控件
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ControlReference() 
        {
            InitializeComponent();
        }

        /// <summary>
        /// 鼠标进入时显示清除按钮
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ControlReference_PointerEntered(
            object sender, 
            Avalonia.Input.PointerEventArgs e)
        {
            buf.IsVisible = true;
        }

        /// <summary>
        /// 鼠标离开时隐藏清除按钮
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ControlReference_PointerExited(
            object sender,
            Avalonia.Input.PointerEventArgs e)
        {
            buf.IsVisible = false;
        }

        /// <summary>
        /// 执行清除文本
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Button_Click(
            object sender, 
            Avalonia.Interactivity.RoutedEventArgs e)
        {
            ClearReferenceTextEvent?.Invoke(this, EventArgs.Empty);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.0.0")]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            Avalonia.Controls.INameScope nameScope = Avalonia.Controls.NameScopeExtensions.FindNameScope((Avalonia.LogicalTree.ILogical)this);
            buf = nameScope != null ? Avalonia.Controls.NameScopeExtensions.Find<Avalonia.Controls.Grid>(nameScope, "buf") : null;
        }
    }
}
