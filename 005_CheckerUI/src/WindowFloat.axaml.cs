/*
 * A small floating window that stays on top and does not take focus, and acts as the control panel
 * for text checking. Its settings model is loaded from stored user settings, bound as the
 * DataContext and saved again whenever the pin or disable toggles change. Position handling keeps
 * the window inside the screen's working area and remembers the position while pinned. Hovering
 * the right-hand box expands the panel, and leaving it collapses the panel. The shared
 * _isContextMenuOpened flag keeps the panel expanded while the flyout or the context menu built on
 * each click is open.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CheckLib;
using Checker.Lib;
using Checker.Lib.Config;
using ImageLibAvalonia;
using MsBox.Avalonia;
using static Vanara.PInvoke.User32;
using HWND = Vanara.PInvoke.HWND;

namespace Checker.UI
{
    public partial class WindowFloat : Window
    {
        /// <summary>
        /// Holds every persisted toggle and the saved position. The handlers below change it and
        /// then call Save, so the values come back through LoadUserSetting under the same key on
        /// the next start.
        /// </summary>
        public WindowFloatModel Model { get; set; }

        public WindowFloat()
        {
            // Settings are looked up under the type's name. A null result means nothing was
            // stored, and the defaults from a new WindowFloatModel are used instead.
            WindowFloatModel model =
                ConfigManager.Instance.LoadUserSetting<WindowFloatModel>(nameof(WindowFloatModel));

            if (model != null)
            {
                Model = model;
            }
            else
            {
                Model = new WindowFloatModel();
            }

            // Set before InitializeComponent, so the XAML bindings resolve against Model from the
            // start.
            this.DataContext = Model;

            InitializeComponent();

            // ClientSizeProperty.Changed is a class-wide observable that fires for every Window
            // instance, so OnClientSizeChanged filters on the sender itself.
            Window.ClientSizeProperty.Changed.Subscribe(OnClientSizeChanged);

            this.Opened += WindowFloat_Opened;
            this.PositionChanged += WindowFloat_PositionChanged;

            // The flyout hooks toggle the same flag as the context menu, so the panel does not
            // collapse while the flyout is showing.
            if (FloatRight?.Flyout != null)
            {
                FloatRight.Flyout.Opened += Flyout_Opened;
                FloatRight.Flyout.Closed += Flyout_Closed;
            }


            if (WindowManager.Instance != null)
            {
                WindowManager.Instance.Model.PropertyChanged += Model_PropertyChanged;
            }
        }

        private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
        }

        private void OnClientSizeChanged(AvaloniaPropertyChangedEventArgs<Avalonia.Size> e)
        {
            if (e?.Sender != this)
            {
                return;
            }

            // Moves the window by the size change so its bottom-right corner stays fixed. Example:
            // at scaling 1.5, a width shrinking from 300 to 200 gives offsetX 150, so X moves 150
            // pixels right. Growing gives a negative offset and moves it left. The int casts
            // truncate any fraction.
            double offsetX = (e.OldValue.Value.Width - e.NewValue.Value.Width) * RenderScaling;
            double offsetY = (e.OldValue.Value.Height - e.NewValue.Value.Height) * RenderScaling;
            offsetX = Position.X + offsetX;
            offsetY = Position.Y + offsetY;
            Position = new PixelPoint((int)offsetX, (int)offsetY);
        }

        private void WindowFloat_PositionChanged(object? sender, PixelPointEventArgs e)
        {
            
            // The position is stored only when pinned and after the window has loaded, so moves
            // made during startup or through SetPostion while unpinned do not overwrite the saved
            // value.
            if (Model.IsPin && this.IsLoaded)
            {
                Model.Position  =new System.Drawing.Point(e.Point.X,e.Point.Y);
                Model.Save();
            }
            
            var x = e.Point.X;
            var y = e.Point.Y;
            // Within 50 pixels of the top edge the tooltip opens below the window, otherwise to
            // its right with a small upward offset.
            if (y < 50)
            {
                Model.ToolTipPlacementMode = PlacementMode.Bottom;
                Model.ToolTipVerticalOffset=10;
            }
            else
            {
                Model.ToolTipPlacementMode = PlacementMode.Right;
                Model.ToolTipVerticalOffset=-10;
            }
            // CheckScreenEnd may assign Position, which raises this handler again. On that second
            // pass the window is already within bounds, so no further move happens.
            CheckScreenEnd(x, y);
           
        }

        /// <summary>
        /// Pulls the window back inside the working area when its right or bottom edge would go
        /// past it. Window size is in device-independent units and is multiplied by the screen
        /// scaling to compare with pixel positions. Example: width 100 at scaling 1.5 and a working
        /// area whose right edge is 1920 puts X at 1770 at most.
        /// </summary>
        private void CheckScreenEnd(int x,int y)
        {
             // 调整位置逻辑
                    int newX = x;
                    // Only the right and bottom edges are corrected. A window past the left or top
                    // edge keeps its coordinates.
                    int newY = y;

                    // 获取屏幕工作区尺寸
                    var screens =  ImageLibAvalonia.ScreenHelper.GetScreenSize(this);
                    // When no screen information is returned, newX and newY stay equal to x and y,
                    // and the window is not moved.
                    if (screens!=null)
                    {
                        // 计算右边界和下边界
                        int rightBound = screens.Value.WorkingAreaX + screens.Value.WorkingAreaWidth;
                        int bottomBound = screens.Value.WorkingAreaY + screens.Value.WorkingAreaHeight;

                        // 右边界校正
                        if (x + Width*screens.Value.Scaling > rightBound)
                        {
                            newX = rightBound-(int)(Width * screens.Value.Scaling);
                        }

                        // 下边界校正
                        if (y + Height * screens.Value.Scaling > bottomBound)
                        {
                            newY = bottomBound- (int)(Height * screens.Value.Scaling);
                        }
                    }

                    // 应用坐标校正
                    if (newX != x || newY != y)
                    {
                        Position = new PixelPoint(newX, newY);
                        return;
                    }
                    
                    
                    
        }

        void WindowFloat_Opened(object? sender, EventArgs e)
        {
            
            // The native style change needs a platform handle, which exists once the window has
            // opened.
            DisableActiveWindow();
            if (Model.IsPin)
            {
                // A pinned window returns to its last saved pixel position.
                Position = new PixelPoint(Model.Position.X, Model.Position.Y);
            }
            
            
            
           
        }


        private void OnDragStart(object sender, PointerPressedEventArgs e)
        {
            this.BeginMoveDrag(e);
        }

        private void ButtonCheck_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles between starting and cancelling. Turning checking on starts
            // CheckTextAsync without awaiting it, and turning it off cancels through CheckerApi.
            WindowManager.Instance.Model.IsChecking = !WindowManager.Instance.Model.IsChecking;
            if (WindowManager.Instance.Model.IsChecking)
            {
                WindowManager.Instance?.CheckTextAsync(CommandName.CheckText);
                return;
            }

            CheckerApi.Instance?.Cancel();
        }


        private void ButtonGenerate_Click(object? sender, RoutedEventArgs e)
        {
            WindowManager.Instance.ShowGenerateWindow();
        }


        public void SetPostion(System.Drawing.Point pointLeftTop, nint hwndHost)
        {
            // A pinned window ignores the requested point and is only pulled back inside the
            // working area. Otherwise it moves to the given top-left pixel point.
            if (
                Model.IsPin
                )
            {
                CheckScreenEnd(Position.X,Position.Y);    
                return;
            }
            
           

            var x = pointLeftTop.X;
            var y = pointLeftTop.Y;
            Position = new PixelPoint(x, y);
        }


        private void PinButton_Click(object? sender, RoutedEventArgs e)
        {
            
            Model.IsPin=!Model.IsPin;
            Model.Save();
        }


        private void ClearAllMark_Click(object? sender, RoutedEventArgs e)
        {
            WindowManager.Instance?.ClearAllMark();
        }

        private void ViewComment_Click(object? sender, RoutedEventArgs e)
        {
            var textFileString = WindowManager.Instance.InspectHelper?.GetCheckText();

            var file = "";
            try
            {
                if (!string.IsNullOrEmpty(textFileString))
                {
                    file = Path.GetTempFileName();
                    File.WriteAllText(file, textFileString);
                }

                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(AppContext.BaseDirectory, "Checker.UI.exe"),
                };

                if (!string.IsNullOrEmpty(file))
                {
                    processInfo.ArgumentList.Add("-f");
                    processInfo.ArgumentList.Add(file);
                }

                Process.Start(processInfo);
            }
            catch (Exception exception)
            {
                Program.ShowErrorMessageInUI("详情如下：", exception.Message);
            }
        }


        private void BaiduButton_Click(object? sender, RoutedEventArgs e)
        {
            // Flips the flag and persists it at once. The menu built in OtherButton_OnClick reads
            // it to show or hide the check icon.
            Model.IsAppDisable = !Model.IsAppDisable;
            Model.Save();
        }

        private void DisableOneHourButton_Click(object? sender, RoutedEventArgs e)
        {
            Model.IsAppDisableOneHour = !Model.IsAppDisableOneHour;
            Model.Save();
        }


        private void OtherButton_OnClick(object? sender, RoutedEventArgs e)
        {
            // The menu is rebuilt on every click, so each check icon reflects the model's current
            // flags. Its open and close events drive _isContextMenuOpened.
            var contextMenu = new ContextMenu();
            contextMenu.Opened += ContextMenu_Opened;
            contextMenu.Closed += ContextMenu_Closed;


            var inspectFileItem = new MenuItem
            {
                Header = WindowLangHelper.GetLang("check_file")
            };
            contextMenu.Items.Add(inspectFileItem);
            inspectFileItem.Click += ViewComment_Click;


            contextMenu.Items.Add(new Separator());
            var checkItem = new MenuItem
            {
                Header = WindowLangHelper.GetLang("check_type")
            };
            contextMenu.Items.Add(checkItem);

            // Each check command becomes a submenu entry. Its text comes from ToString on the
            // command item.
            foreach (var commandItem in WindowManager.CheckCommandItems)
            {
                var radioItem = new MenuItem
                {
                    Header = commandItem.ToString()
                };

                // foreach gives each iteration its own commandItem, so every entry starts a check
                // with its own command.
                radioItem.Click += (sender, args) =>
                {
                    WindowManager.Instance?.CheckTextAsync(commandItem);
                };

                checkItem.Items.Add(radioItem);
            }


            var clearItem = new MenuItem
            {
                Header = WindowLangHelper.GetLang("clean_up_mark")
            };
            contextMenu.Items.Add(clearItem);
            clearItem.Click += ClearAllMark_Click;

            contextMenu.Items.Add(new Separator());


            var baiduItem = new MenuItem
            {
                Header = WindowLangHelper.GetLang("disable"),
                Icon = Model.IsAppDisable ? UtilLib.GetCheckIcon() : null
            };
            contextMenu.Items.Add(baiduItem);
            baiduItem.Click += BaiduButton_Click;


            var oneHourItem = new MenuItem
            {
                Header = WindowLangHelper.GetLang("reset_right") + "1" + WindowLangHelper.GetLang("hours"),
                Icon =Model.IsAppDisableOneHour?UtilLib.GetCheckIcon():null
            };
            contextMenu.Items.Add(oneHourItem);
            oneHourItem.Click += DisableOneHourButton_Click;


            contextMenu.Items.Add(new Separator());


            var pinItem = new MenuItem()
            {
                Header = WindowLangHelper.GetLang("pin_on_top"),
                Icon = Model.IsPin ? UtilLib.GetCheckIcon() : null
            };
            contextMenu.Items.Add(pinItem);
            pinItem.Click += PinButton_Click;


            contextMenu.Items.Add(new Separator());


            var settingItem = new MenuItem
            {
                Header = WindowLangHelper.GetLang("setting"),
            };
            contextMenu.Items.Add(settingItem);
            settingItem.Click += SettingItem_Click;

            // The menu is anchored to the clicked control. If the sender is not a Control, the
            // cast yields null.
            contextMenu.Open(sender as Control);
        }

        private static void SettingItem_Click(object? sender, RoutedEventArgs e)
        {
            WindowSetting w = new WindowSetting();
            w.Show();
        }

        private void FloatRightBox_OnPointerEntered(object? sender, PointerEventArgs e)
        {
            // Entering the right-hand box always expands the panel. Collapsing goes through
            // Collapse, which can refuse.
            Model.IsExtended = true;
        }

        private void FloatRightBox_OnPointerExited(object? sender, PointerEventArgs e)
        {
           
            
            Collapse();
        }

        /// <summary>
        /// Leaves the panel expanded while a menu or the flyout is open. The close handlers call
        /// this again, so the panel folds once the menu goes away.
        /// </summary>
        void Collapse()
        {
            if (_isContextMenuOpened)
            {
                return;
            }
            Model.IsExtended = false;
        }


        private void DisableActiveWindow()
        {
            var topLevel = TopLevel.GetTopLevel(this);
            // Yields null when the window has no native handle yet, and the method then does
            // nothing.
            var hwnd = topLevel?.TryGetPlatformHandle()?.Handle;


            if (hwnd == null)
            {
                return;
            }

            HWND floatWindow = new HWND(hwnd!.Value);


            nint exStyle = GetWindowLong(floatWindow, WindowLongFlags.GWL_EXSTYLE); //获取目标窗口属性
            // The OR keeps the existing extended styles and adds three Win32 flags. The window
            // stays above normal windows, clicking it does not activate it, so focus stays in the
            // other application, and as a tool window it is kept off the taskbar.
            exStyle = exStyle |
                      (nint)(WindowStylesEx.WS_EX_TOPMOST
                             | WindowStylesEx.WS_EX_NOACTIVATE | WindowStylesEx.WS_EX_TOOLWINDOW);
            SetWindowLong(floatWindow, WindowLongFlags.GWL_EXSTYLE, exStyle);
        }


        /// <summary>
        /// One flag is shared by the flyout and the context menu. Whichever closes last sets it to
        /// false, and closing either one resets it.
        /// </summary>
        private bool _isContextMenuOpened;

        private void Flyout_Opened(object? s, EventArgs e)
        {
            _isContextMenuOpened = true;
        }

        private void Flyout_Closed(object? s, EventArgs e)
        {
            _isContextMenuOpened = false;
            // The panel collapses when the flyout closes, even if the pointer is still over the
            // box.
            Collapse();
        }

        private  void ContextMenu_Opened(object? sender, RoutedEventArgs e)
        {
            _isContextMenuOpened = true;
        }
        private  void ContextMenu_Closed(object? sender, RoutedEventArgs e)
        {
            
            _isContextMenuOpened = false;
            Collapse();
        }
    }
}
