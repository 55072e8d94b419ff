using System;
using ReactiveUI;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The pop-up state of a toolbar menu. A menu whose only item is a content panel opens as a
    /// panel that can be moved, resized and pinned; a pinned panel stays open and keeps its place
    /// and size (which a store may save, see <see cref="IToolbarMenuPanelStateStore"/>). An
    /// unpinned panel goes back to its default place when it closes.
    /// </summary>
    public class ToolbarMenuPanelStateVm : ReactiveObject
    {
        private bool isPinned_;
        private bool contentPanelAvailable_;
        private double horizontalOffset_;
        private double verticalOffset_;
        private double width_ = double.NaN;
        private double height_ = double.NaN;

        public bool IsPinned
        {
            get => isPinned_;
            private set
            {
                this.RaiseAndSetIfChanged(ref isPinned_, value);
                this.RaisePropertyChanged(nameof(ShouldPopupStayOpen));
            }
        }

        public double HorizontalOffset
        {
            get => horizontalOffset_;
            private set => this.RaiseAndSetIfChanged(ref horizontalOffset_, value);
        }

        public double VerticalOffset
        {
            get => verticalOffset_;
            private set => this.RaiseAndSetIfChanged(ref verticalOffset_, value);
        }

        /// <summary>
        /// NaN while the panel takes its natural width.
        /// </summary>
        public double Width
        {
            get => width_;
            private set => this.RaiseAndSetIfChanged(ref width_, value);
        }

        /// <summary>
        /// NaN while the panel takes its natural height.
        /// </summary>
        public double Height
        {
            get => height_;
            private set => this.RaiseAndSetIfChanged(ref height_, value);
        }

        public bool IsPanelMode => contentPanelAvailable_;

        public bool IsPanelHeaderVisible => IsPanelMode;

        public bool IsResizeGripVisible => IsPanelMode;

        public bool ShouldPopupStayOpen => IsPanelMode && IsPinned;

        public void SetContentPanelAvailable(bool available)
        {
            if (contentPanelAvailable_ == available) { return; }
            contentPanelAvailable_ = available;
            if (!available) { IsPinned = false; }
            this.RaisePropertyChanged(nameof(IsPanelMode));
            this.RaisePropertyChanged(nameof(IsPanelHeaderVisible));
            this.RaisePropertyChanged(nameof(IsResizeGripVisible));
            this.RaisePropertyChanged(nameof(ShouldPopupStayOpen));
        }

        public void SetPinned(bool pinned)
        {
            IsPinned = pinned && IsPanelMode;
        }

        /// <summary>
        /// Called before the pop-up opens: a menu that is not a panel always opens at its default
        /// place.
        /// </summary>
        public void PrepareForOpen()
        {
            if (!IsPanelMode)
            {
                ResetPlacement();
            }
        }

        public void Close()
        {
            if (!IsPinned)
            {
                ResetPlacement();
            }
        }

        public void Move(double horizontalChange, double verticalChange)
        {
            if (!IsPanelMode) { return; }
            HorizontalOffset = Usable(HorizontalOffset) + Usable(horizontalChange);
            VerticalOffset = Usable(VerticalOffset) + Usable(verticalChange);
        }

        /// <summary>
        /// Grows or shrinks the panel from its current size (its actual size while it has none
        /// set), never below the minimum.
        /// </summary>
        public void Resize(double horizontalChange, double verticalChange, double minimumWidth, double minimumHeight,
                           double actualWidth, double actualHeight)
        {
            if (!IsPanelMode) { return; }
            var width = double.IsNaN(Width) ? actualWidth : Width;
            var height = double.IsNaN(Height) ? actualHeight : Height;
            Width = Math.Max(minimumWidth, Usable(width) + Usable(horizontalChange));
            Height = Math.Max(minimumHeight, Usable(height) + Usable(verticalChange));
        }

        /// <summary>
        /// Takes back a saved state; a missing size leaves the natural size.
        /// </summary>
        public void Restore(bool isPinned, double horizontalOffset, double verticalOffset, double? width, double? height)
        {
            HorizontalOffset = Usable(horizontalOffset);
            VerticalOffset = Usable(verticalOffset);
            Width = width.HasValue && width.Value > 0 ? width.Value : double.NaN;
            Height = height.HasValue && height.Value > 0 ? height.Value : double.NaN;
            IsPinned = isPinned;
        }

        private void ResetPlacement()
        {
            HorizontalOffset = 0.0;
            VerticalOffset = 0.0;
        }

        private static double Usable(double value) => double.IsNaN(value) || double.IsInfinity(value) ? 0.0 : value;
    }
}
