/*
 * A WPF toolbar button whose popup shows either the menu's groups or, when the menu holds exactly
 * one group with exactly one content item, that item's content panel. The popup can also act as a
 * movable, resizable, pinnable panel driven by the view model's ToolbarPanelState. On activation,
 * reactive bindings push view-model values to the controls, and readiness subscriptions watch the
 * menu's group and item collections so content-panel availability is recomputed whenever their
 * shape changes. Each user action, open or close first updates the panel state and then calls
 * ApplyPanelStateToView, which copies that state onto the popup. On opening, the popup's native
 * window is owned by the hosting window and taken out of the topmost band.
 */
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using ReactiveUI;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Interaction logic for ToolbarMenuView.xaml.
    /// </summary>
    public partial class ToolbarMenuView : ToolbarMenuViewBase
    {
        /// <summary>
        /// Passed to ToolbarPanelState.Resize as the minimum panel width and height.
        /// </summary>
        private const double MinimumPanelWidth = 220;
        private const double MinimumPanelHeight = 120;
        /// <summary>
        /// Win32 GWL_HWNDPARENT index; for a top-level window, setting it through SetWindowLong
        /// changes the window's owner.
        /// </summary>
        private const int GwlHwndParent = -8;
        /// <summary>
        /// Together with SwpNoMove and SwpNoActivate, makes SetWindowPos change only the z-order
        /// without moving, resizing or focusing the window.
        /// </summary>
        private const uint SwpNoSize = 0x0001;
        private const uint SwpNoMove = 0x0002;
        private const uint SwpNoActivate = 0x0010;
        /// <summary>
        /// Menu mode pads the border and leaves the body flush; panel mode does the reverse, so the
        /// panel header can span the full width.
        /// </summary>
        private static readonly Thickness PopupMenuPadding = new Thickness(8.0);
        private static readonly Thickness PanelPopupPadding = new Thickness(0.0);
        private static readonly Thickness MenuBodyMargin = new Thickness(0.0);
        private static readonly Thickness PanelBodyMargin = new Thickness(8.0);
        /// <summary>
        /// Win32 HWND_NOTOPMOST, used as the insert-after handle to place a window below all
        /// topmost windows.
        /// </summary>
        private static readonly IntPtr HwndNotTopmost = new IntPtr(-2);
        /// <summary>
        /// Window hosting this control, cached on Loaded and cleared on Unloaded;
        /// AttachPopupToOwner does nothing while it is null.
        /// </summary>
        private Window ownerWindow_;

        public ToolbarMenuView()
        {
            this.InitializeComponent();
            this.popMenu.Opened += this.PopMenu_Opened;
            this.popMenu.Closed += this.PopMenu_Closed;
            this.Loaded += this.ToolbarMenuView_Loaded;
            this.Unloaded += this.ToolbarMenuView_Unloaded;

            this.WhenActivated((CompositeDisposable disposables) =>
            {
                // Each SerialDisposable disposes its previous content when a new one is assigned,
                // so switching view models tears down the old activation and readiness
                // subscriptions.
                var viewModelActivation = new SerialDisposable().DisposeWith(disposables);
                var menuReadinessSubscription = new SerialDisposable().DisposeWith(disposables);
                var menuGroupReadinessSubscription = new SerialDisposable().DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel)
                    .Subscribe(vm =>
                    {
                        // A null view model assigns Disposable.Empty, which still disposes the
                        // previous model's activation.
                        viewModelActivation.Disposable = vm?.Activator.Activate() ?? Disposable.Empty;
                        this.ConnectMenuReadiness(vm, menuReadinessSubscription, menuGroupReadinessSubscription);
                        this.RefreshContentPanelAvailability();
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ViewModel)
                    .Select(vm => new
                    {
                        HasIcon = !string.IsNullOrEmpty(vm?.IconKey),
                        FrameTitle = (bool?)(vm?.FrameTitle) == true
                    })
                    .Subscribe(state =>
                    {
                        // With FrameTitle true, or with no icon, the icon-title panel is collapsed
                        // and the framed title is shown; for example, IconKey set and FrameTitle
                        // false shows the icon-title panel instead. The icon and arrow depend only
                        // on whether an icon key exists.
                        var collapseIcon = state.FrameTitle || !state.HasIcon;
                        this.pnlIconTitle.Visibility = collapseIcon ? Visibility.Collapsed : Visibility.Visible;
                        this.brdTitleFrame.Visibility = collapseIcon ? Visibility.Visible : Visibility.Collapsed;
                        this.imgIcon.Visibility = state.HasIcon ? Visibility.Visible : Visibility.Collapsed;
                        this.imgArrow.Visibility = state.HasIcon ? Visibility.Visible : Visibility.Collapsed;
                    })
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.IconKey, v => v.imgIcon.Kind)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, v => v.txtTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Title, v => v.txtIconTitle.Text)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.TitleMinWidth, v => v.txtTitle.MinWidth)
                    .DisposeWith(disposables);

                // Falls back to the title when the tooltip is null or whitespace; null view models
                // are filtered out, so the last tooltip stays in place.
                this.WhenAnyValue(x => x.ViewModel).Where(x => x != null)
                    .Select(x => string.IsNullOrWhiteSpace(x.Tooltip) ? x.Title : x.Tooltip)
                    .BindTo(this, view => view.btnCmd.ToolTip)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.MenuGroups, v => v.lstMenuGroups.ItemsSource)
                    .DisposeWith(disposables);

                this.OneWayBind(ViewModel, vm => vm.Enabled, v => v.IsEnabled)
                    .DisposeWith(disposables);

                // Two-way binding, so a popup closed by WPF (for example, by a click outside it
                // when StaysOpen is false) also writes false back to ShowMenu.
                this.Bind(ViewModel, vm => vm.ShowMenu, v => v.popMenu.IsOpen)
                    .DisposeWith(disposables);
            });
        }

        private void ToolbarMenuView_Loaded(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the control is not inside a window.
            var ownerWindow = Window.GetWindow(this);

            // Loaded can fire more than once, for example after re-parenting; nothing changes if
            // the host window is the same.
            if (ReferenceEquals(this.ownerWindow_, ownerWindow))
                return;

            this.DisconnectOwnerWindow();
            this.ownerWindow_ = ownerWindow;
        }

        private void ToolbarMenuView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.DisconnectOwnerWindow();
        }

        private void DisconnectOwnerWindow()
        {
            if (this.ownerWindow_ is null)
                return;

            this.ownerWindow_ = null;
        }

        private void AttachPopupToOwner()
        {
            // Requires an open popup with content and a known host window.
            if (!this.popMenu.IsOpen || this.popMenu.Child is null || this.ownerWindow_ is null)
                return;

            // The popup child's HwndSource is the popup's own native window; until the popup is
            // shown there is no source or handle to change.
            if (PresentationSource.FromVisual(this.popMenu.Child) is not HwndSource popupSource
                || popupSource.Handle == IntPtr.Zero)
            {
                return;
            }

            var ownerHandle = new WindowInteropHelper(this.ownerWindow_).Handle;

            if (ownerHandle == IntPtr.Zero)
                return;

            // Owning the popup to the host window keeps it above that window, and the following
            // SetWindowPos moves it out of the topmost band so it no longer covers other
            // applications' windows.
            SetWindowOwner(popupSource.Handle, ownerHandle);
            SetWindowPos(
                popupSource.Handle,
                HwndNotTopmost,
                0,
                0,
                0,
                0,
                SwpNoMove | SwpNoSize | SwpNoActivate);
        }

        private static void SetWindowOwner(nint windowHandle, IntPtr ownerHandle)
        {
            // In a 64-bit process, SetWindowLongPtrW is used so the full handle is stored; 32-bit
            // user32 exports only SetWindowLongW, which takes a 32-bit value.
            if (IntPtr.Size == 8)
                SetWindowLongPtr(windowHandle, GwlHwndParent, ownerHandle);
            else
                SetWindowLong(windowHandle, GwlHwndParent, ownerHandle.ToInt32());
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr(IntPtr hWnd, int index, IntPtr newValue);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongW", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int newValue);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int x,
            int y,
            int width,
            int height,
            uint flags);

        private void btnCmd_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel is null)
                return;

            // Availability is refreshed first so PrepareForOpen sees whether a content panel
            // exists.
            this.RefreshContentPanelAvailability();
            this.ViewModel.ToolbarPanelState.PrepareForOpen();
            this.ApplyPanelStateToView();
            // Outside panel mode every click opens the menu. In panel mode the click toggles it:
            // ShowMenu true becomes false, and false becomes true.
            this.ViewModel.ShowMenu = !this.ViewModel.ToolbarPanelState.IsPanelMode || !this.ViewModel.ShowMenu;
        }

        /// <summary>
        /// Repeats the open preparation, so opens caused by the ShowMenu binding rather than the
        /// button get the same layout, then reparents the now-existing popup window.
        /// </summary>
        private void PopMenu_Opened(object sender, EventArgs e)
        {
            this.RefreshContentPanelAvailability();
            this.ViewModel?.ToolbarPanelState.PrepareForOpen();
            this.ApplyPanelStateToView();
            this.AttachPopupToOwner();
        }

        private void PopMenu_Closed(object sender, EventArgs e)
        {
            // Lets the panel state react to the close before the view is re-laid out for menu
            // mode.
            this.ViewModel?.ToolbarPanelState.Close();
            this.ApplyPanelStateToView();
        }

        private void btnPin_Click(object sender, RoutedEventArgs e)
        {
            // Marks the click handled so it does not bubble further up the popup's element tree.
            e.Handled = true;
            this.ViewModel?.ToolbarPanelState.SetPinned(this.btnPin.IsChecked == true);
            this.ApplyPanelStateToView();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (this.ViewModel is not null)
                this.ViewModel.ShowMenu = false;
        }

        private void PanelDragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            e.Handled = true;
            this.ViewModel?.ToolbarPanelState.Move(e.HorizontalChange, e.VerticalChange);
            this.ApplyPanelStateToView();
        }

        private void PanelResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            e.Handled = true;
            // The drag deltas are passed along with the minimum size and the border's current
            // rendered size.
            this.ViewModel?.ToolbarPanelState.Resize(
                e.HorizontalChange,
                e.VerticalChange,
                MinimumPanelWidth,
                MinimumPanelHeight,
                this.brdPopup.ActualWidth,
                this.brdPopup.ActualHeight);
            this.ApplyPanelStateToView();
        }

        private void RefreshContentPanelAvailability()
        {
            // A content panel is available only when GetContentOnlyMenuItem finds the single
            // content item.
            this.ViewModel?.ToolbarPanelState.SetContentPanelAvailable(GetContentOnlyMenuItem(this.ViewModel) is not null);
            this.ApplyPanelStateToView();
        }

        private void ApplyPanelStateToView()
        {
            var state = this.ViewModel?.ToolbarPanelState;

            // Without a view model, the popup falls back to a plain, non-sticky menu layout with
            // all panel chrome hidden.
            if (state is null)
            {
                this.popMenu.StaysOpen = false;
                this.brdPopup.Padding = PopupMenuPadding;
                this.grdMenuBody.Margin = MenuBodyMargin;
                this.grdPanelHeader.Visibility = Visibility.Collapsed;
                this.pnlPanelDragHint.Visibility = Visibility.Collapsed;
                this.btnClose.Visibility = Visibility.Collapsed;
                this.grdPanelFooter.Visibility = Visibility.Collapsed;
                this.panelResizeThumb.Visibility = Visibility.Collapsed;
                this.lstMenuGroups.Visibility = Visibility.Visible;
                this.panelContentHost.ViewModel = null;
                this.panelContentHost.Visibility = Visibility.Collapsed;
                return;
            }

            var contentItem = GetContentOnlyMenuItem(this.ViewModel);
            var hasContentItem = contentItem is not null;

            this.btnPin.IsChecked = state.IsPinned;
            this.btnPin.ToolTip = state.IsPinned ? "Unpin panel" : "Pin panel";

            this.popMenu.StaysOpen = state.ShouldPopupStayOpen;
            this.popMenu.HorizontalOffset = state.HorizontalOffset;
            this.popMenu.VerticalOffset = state.VerticalOffset;
            this.brdPopup.Padding = state.IsPanelMode ? PanelPopupPadding : PopupMenuPadding;
            this.grdMenuBody.Margin = state.IsPanelMode ? PanelBodyMargin : MenuBodyMargin;
            this.grdPanelHeader.Visibility = state.IsPanelHeaderVisible ? Visibility.Visible : Visibility.Collapsed;
            this.panelDragThumb.IsEnabled = state.IsPanelMode;
            this.pnlPanelDragHint.Visibility = state.IsPanelMode ? Visibility.Visible : Visibility.Collapsed;
            this.btnClose.Visibility = state.IsPanelMode ? Visibility.Visible : Visibility.Collapsed;
            this.grdPanelFooter.Visibility = state.IsResizeGripVisible ? Visibility.Visible : Visibility.Collapsed;
            this.panelResizeThumb.Visibility = state.IsResizeGripVisible ? Visibility.Visible : Visibility.Collapsed;
            // A content-only menu replaces the group list with the hosted content view.
            this.lstMenuGroups.Visibility = hasContentItem ? Visibility.Collapsed : Visibility.Visible;
            this.panelContentHost.ViewModel = hasContentItem ? contentItem : null;
            this.panelContentHost.Visibility = hasContentItem ? Visibility.Visible : Visibility.Collapsed;

            // NaN means no explicit size; ClearValue removes any earlier local width so the border
            // sizes to its content again.
            if (double.IsNaN(state.Width))
                this.brdPopup.ClearValue(FrameworkElement.WidthProperty);
            else
                this.brdPopup.Width = state.Width;

            if (double.IsNaN(state.Height))
                this.brdPopup.ClearValue(FrameworkElement.HeightProperty);
            else
                this.brdPopup.Height = state.Height;
        }

        private void ConnectMenuReadiness(MenuVm menu,
            SerialDisposable menuReadinessSubscription,
            SerialDisposable menuGroupReadinessSubscription)
        {
            // Assigning the new composite disposes every subscription made for the previous menu.
            var subscription = new CompositeDisposable();
            menuReadinessSubscription.Disposable = subscription;

            if (menu is null)
            {
                menuGroupReadinessSubscription.Disposable = Disposable.Empty;
                this.RefreshContentPanelAvailability();
                return;
            }

            // When the MenuGroups property is replaced, the per-group subscriptions are rebuilt
            // and availability is rechecked.
            if (menu is INotifyPropertyChanged notify)
            {
                Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => notify.PropertyChanged += h,
                        h => notify.PropertyChanged -= h)
                    .Where(args => args.EventArgs?.PropertyName == nameof(MenuVm.MenuGroups))
                    .Subscribe(_ =>
                    {
                        this.ConnectMenuGroupReadiness(menu, menuGroupReadinessSubscription);
                        this.RefreshContentPanelAvailability();
                    })
                    .DisposeWith(subscription);
            }

            var groups = menu.MenuGroups;

            // Watches additions and removals of groups; the Disposable.Create entry detaches the
            // handler when this subscription is replaced.
            if (groups is not null)
            {
                ((INotifyCollectionChanged)groups).CollectionChanged += MenuGroupsChanged;
                Disposable.Create(() => ((INotifyCollectionChanged)groups).CollectionChanged -= MenuGroupsChanged)
                    .DisposeWith(subscription);
            }

            // Initial wiring for the groups present now, followed by an immediate availability
            // check.
            this.ConnectMenuGroupReadiness(menu, menuGroupReadinessSubscription);
            this.RefreshContentPanelAvailability();

            void MenuGroupsChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                this.ConnectMenuGroupReadiness(menu, menuGroupReadinessSubscription);
                this.RefreshContentPanelAvailability();
            }
        }

        /// <summary>
        /// Subscribes to every non-null group's MenuItems property changes and item-collection
        /// changes; each one only triggers an availability refresh.
        /// </summary>
        private void ConnectMenuGroupReadiness(MenuVm menu, SerialDisposable menuGroupReadinessSubscription)
        {
            var subscription = new CompositeDisposable();
            // Replacing the composite detaches the handlers from the previous set of groups before
            // new ones are added.
            menuGroupReadinessSubscription.Disposable = subscription;

            if (menu?.MenuGroups is null)
                return;

            foreach (var menuGroup in menu.MenuGroups.Where(x => x is not null))
            {
                if (menuGroup is INotifyPropertyChanged groupNotify)
                {
                    Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                            h => groupNotify.PropertyChanged += h,
                            h => groupNotify.PropertyChanged -= h)
                        .Where(args => args.EventArgs?.PropertyName == nameof(MenuGroupVm.MenuItems))
                        .Subscribe(_ => this.RefreshContentPanelAvailability())
                        .DisposeWith(subscription);
                }

                var items = menuGroup.MenuItems;

                if (items is not null)
                {
                    ((INotifyCollectionChanged)items).CollectionChanged += MenuItemsChanged;
                    Disposable.Create(() => ((INotifyCollectionChanged)items).CollectionChanged -= MenuItemsChanged)
                        .DisposeWith(subscription);
                }
            }

            void MenuItemsChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                this.RefreshContentPanelAvailability();
            }
        }

        /// <summary>
        /// Returns an item only for the exact shape of one group holding one item of type
        /// MenuContentVm; for example, one group with one MenuContentVm returns it, while two
        /// groups, or one group with two items, returns null.
        /// </summary>
        private static MenuContentVm GetContentOnlyMenuItem(MenuVm menu)
        {
            var groups = menu?.MenuGroups;

            if (groups is null || groups.Count != 1)
                return null;

            var items = groups[0]?.MenuItems;

            if (items is null || items.Count != 1)
                return null;

            return items[0] as MenuContentVm;
        }
    }
}
