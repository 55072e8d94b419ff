/*
 * Stores saved toolbar panel state as ToolbarPanelSetting entries looked up by key, ignoring case.
 * Adding or removing entries raises PropertyChanged for Panels, but editing an entry's fields does
 * not, so callers that edit an entry call NotifyPanelsChanged. EnsurePanels recreates an empty
 * list if Panels has been set to null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class ToolbarPanelSettings : SettingsObject
    {
        private ObservableCollection<ToolbarPanelSetting> panels_;

        public ObservableCollection<ToolbarPanelSetting> Panels
        {
            get => panels_;
            set
            {
                // The handler is moved from the old collection to the new one, so only the current
                // list reports changes.
                var prev = panels_;
                this.RaiseAndSetIfChanged(ref panels_, value);

                if (prev != null)
                    prev.CollectionChanged -= Panels_CollectionChanged;

                if (panels_ != null)
                    panels_.CollectionChanged += Panels_CollectionChanged;
            }
        }

        public ToolbarPanelSettings()
        {
            Version = 1;

            PersistanceType = SettingPersistanceType.Source;
            Type = SettingsType.System;

            Name = "gui-toolbar-panels";

            Panels = new ObservableCollection<ToolbarPanelSetting>();
        }

        public ToolbarPanelSetting FindPanel(string key)
        {
            // Null or whitespace keys never match and return null. Null entries in the list are
            // skipped through x?.Key.
            if (string.IsNullOrWhiteSpace(key))
                return null;

            return EnsurePanels().FirstOrDefault(x => string.Equals(x?.Key, key, System.StringComparison.OrdinalIgnoreCase));
        }

        public ToolbarPanelSetting GetOrCreatePanel(string key)
        {
            var panel = FindPanel(key);
            if (panel != null)
                return panel;

            panel = new ToolbarPanelSetting
            {
                Key = key
            };

            // Adding fires CollectionChanged, which raises PropertyChanged for Panels.
            EnsurePanels().Add(panel);
            return panel;
        }

        public void RemovePanel(string key)
        {
            // A non-null result means EnsurePanels has already made Panels non-null, so Remove
            // always has a list to act on.
            var panel = FindPanel(key);
            if (panel != null)
                Panels.Remove(panel);
        }

        public void NotifyPanelsChanged()
        {
            this.RaisePropertyChanged(nameof(Panels));
        }

        private void Panels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Panels));
        }

        private ObservableCollection<ToolbarPanelSetting> EnsurePanels()
        {
            if (Panels == null)
                Panels = new ObservableCollection<ToolbarPanelSetting>();

            return Panels;
        }
    }

    public class ToolbarPanelSetting
    {
        /// <summary>
        /// Plain data with no change notification. Width and Height are null when no usable size
        /// has been stored.
        /// </summary>
        public string Key { get; set; }
        public bool IsPinned { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
    }
}
