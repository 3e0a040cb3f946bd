// Stand-in for Tabalonia's TabsControl and DragTabItem: a tab strip whose tabs carry pin and close buttons
// (running PinItemCommand / CloseItemCommand with the tab container) and an add button calling NewItemFactory.
using System.Collections;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

namespace Tabalonia.Controls
{
    public class TabsControl : TabControl
    {
        public static readonly StyledProperty<bool> ShowDefaultAddButtonProperty =
            AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultAddButton), true);

        public static readonly StyledProperty<bool> ShowDefaultCloseButtonProperty =
            AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultCloseButton), true);

        public static readonly StyledProperty<bool> ShowPinButtonProperty =
            AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowPinButton));

        public static readonly StyledProperty<bool> ShowTabBottomLineProperty =
            AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowTabBottomLine), true);

        public static readonly StyledProperty<ICommand?> CloseItemCommandProperty =
            AvaloniaProperty.Register<TabsControl, ICommand?>(nameof(CloseItemCommand));

        public static readonly StyledProperty<ICommand?> PinItemCommandProperty =
            AvaloniaProperty.Register<TabsControl, ICommand?>(nameof(PinItemCommand));

        public static readonly StyledProperty<Func<object>?> NewItemFactoryProperty =
            AvaloniaProperty.Register<TabsControl, Func<object>?>(nameof(NewItemFactory));

        private Button? _addButton;
        private bool _clearingSelection;

        static TabsControl()
        {
            // A strip may have no selected tab (RemoveAllSelection).
            SelectionModeProperty.OverrideDefaultValue<TabsControl>(SelectionMode.Single);
            // RemoveAllSelection clears the selection without SelectionChanged reaching the handlers.
            SelectionChangedEvent.AddClassHandler<TabsControl>((c, e) =>
            {
                if (c._clearingSelection)
                    e.Handled = true;
            });
        }

        public bool ShowDefaultAddButton { get => GetValue(ShowDefaultAddButtonProperty); set => SetValue(ShowDefaultAddButtonProperty, value); }

        public bool ShowDefaultCloseButton { get => GetValue(ShowDefaultCloseButtonProperty); set => SetValue(ShowDefaultCloseButtonProperty, value); }

        public bool ShowPinButton { get => GetValue(ShowPinButtonProperty); set => SetValue(ShowPinButtonProperty, value); }

        public bool ShowTabBottomLine { get => GetValue(ShowTabBottomLineProperty); set => SetValue(ShowTabBottomLineProperty, value); }

        public ICommand? CloseItemCommand { get => GetValue(CloseItemCommandProperty); set => SetValue(CloseItemCommandProperty, value); }

        public ICommand? PinItemCommand { get => GetValue(PinItemCommandProperty); set => SetValue(PinItemCommandProperty, value); }

        public Func<object>? NewItemFactory { get => GetValue(NewItemFactoryProperty); set => SetValue(NewItemFactoryProperty, value); }

        public void RemoveAllSelection()
        {
            _clearingSelection = true;
            try
            {
                SelectedIndex = -1;
            }
            finally
            {
                _clearingSelection = false;
            }
        }

        protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new DragTabItem();

        protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) =>
            NeedsContainer<DragTabItem>(item, out recycleKey);

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            if (_addButton != null)
                _addButton.Click -= OnAddClick;
            _addButton = e.NameScope.Find<Button>("PART_AddButton");
            if (_addButton != null)
                _addButton.Click += OnAddClick;
        }

        // The factory may add the new item to the items itself; it is added here only when it is not there yet.
        private void OnAddClick(object? sender, RoutedEventArgs e)
        {
            var item = NewItemFactory?.Invoke();
            if (item == null)
                return;
            if (ItemsView.IndexOf(item) < 0)
            {
                if (ItemsSource is IList list)
                    list.Add(item);
                else
                    Items.Add(item);
            }
            SelectedItem = item;
        }
    }

    /// <summary>
    /// This stub's tab only adds the pinned flag and has no drag handling, unlike Tabalonia's
    /// DragTabItem, whose tabs can be dragged to reorder them.
    /// </summary>
    public class DragTabItem : TabItem
    {
        public static readonly StyledProperty<bool> IsPinnedButtonProperty =
            AvaloniaProperty.Register<DragTabItem, bool>(nameof(IsPinnedButton));

        /// <summary>Whether the tab's pin button shows the pinned state.</summary>
        public bool IsPinnedButton { get => GetValue(IsPinnedButtonProperty); set => SetValue(IsPinnedButtonProperty, value); }
    }
}

namespace Tabalonia
{
    public class SimpleParamActionCommand(Action<object> action) : ICommand
    {
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => action(parameter!);
    }
}
