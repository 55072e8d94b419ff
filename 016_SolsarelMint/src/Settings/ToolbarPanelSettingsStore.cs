/*
 * Connects a toolbar panel's view-model state to a ToolbarPanelSettings entry with the same key.
 * Connect first restores any saved entry into the state, then listens for changes to the pin flag,
 * offsets or size and writes them back. Disposing the returned object stops the listening. Only
 * pinned panels keep an entry, because unpinning deletes it.
 */
using System;
using System.ComponentModel;
using System.Reactive.Disposables;
using ReactiveUI;
using Solsarel.Core.Gui;

namespace Solsarel.Mint.Settings
{
    public class ToolbarPanelSettingsStore : IToolbarMenuPanelStateStore
    {
        readonly ToolbarPanelSettings settings_;

        public ToolbarPanelSettingsStore(ToolbarPanelSettings settings)
        {
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public IDisposable Connect(string key, ToolbarMenuPanelStateVm state)
        {
            // With no usable key or state, nothing is restored or watched, and the returned
            // disposable does nothing.
            if (string.IsNullOrWhiteSpace(key) || state == null)
                return Disposable.Empty;

            // Restoring before the handler is attached keeps the values set by Restore from being
            // captured straight back.
            Restore(key, state);

            PropertyChangedEventHandler handler = (sender, args) =>
            {
                // A null or empty property name, which by convention means that all properties
                // changed, also triggers a capture.
                if (ShouldCapture(args.PropertyName))
                    Capture(key, state);
            };

            ((ReactiveObject)state).PropertyChanged += handler;

            // The closure holds the same handler instance that was added, so the unsubscription
            // removes exactly that handler.
            return Disposable.Create(() =>
            {
                ((ReactiveObject)state).PropertyChanged -= handler;
            });
        }

        void Restore(string key, ToolbarMenuPanelStateVm state)
        {
            var panel = settings_.FindPanel(key);
            if (panel == null)
                return;

            state.Restore(panel.IsPinned, panel.HorizontalOffset, panel.VerticalOffset, panel.Width, panel.Height);
        }

        /// <summary>
        /// Values are cleaned before storing. For example, an offset of NaN or infinity becomes
        /// 0.0, and a width of 0, a negative width, NaN or infinity becomes null, while 240 is
        /// kept.
        /// </summary>
        void Capture(string key, ToolbarMenuPanelStateVm state)
        {
            if (!state.IsPinned)
            {
                settings_.RemovePanel(key);
                return;
            }

            var panel = settings_.GetOrCreatePanel(key);
            panel.IsPinned = true;
            panel.HorizontalOffset = NormalizeOffset(state.HorizontalOffset);
            panel.VerticalOffset = NormalizeOffset(state.VerticalOffset);
            panel.Width = NormalizeSize(state.Width);
            panel.Height = NormalizeSize(state.Height);
            // Editing the fields of an existing entry raises no collection event, so the settings
            // object is told explicitly.
            settings_.NotifyPanelsChanged();
        }

        static bool ShouldCapture(string propertyName)
        {
            return string.IsNullOrEmpty(propertyName) ||
                propertyName == nameof(ToolbarMenuPanelStateVm.IsPinned) ||
                propertyName == nameof(ToolbarMenuPanelStateVm.HorizontalOffset) ||
                propertyName == nameof(ToolbarMenuPanelStateVm.VerticalOffset) ||
                propertyName == nameof(ToolbarMenuPanelStateVm.Width) ||
                propertyName == nameof(ToolbarMenuPanelStateVm.Height);
        }

        static double NormalizeOffset(double value)
        {
            return IsUsableNumber(value) ? value : 0.0;
        }

        static double? NormalizeSize(double value)
        {
            return IsUsableNumber(value) && value > 0 ? value : (double?)null;
        }

        static bool IsUsableNumber(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }
    }
}
