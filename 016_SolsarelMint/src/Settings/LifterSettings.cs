/*
 * Holds the machine's lifter configurations as one observable list. Any edit inside that list
 * becomes a change notification for the Lifters property itself, so listeners see additions and
 * removals as well as replacement of the whole list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Lifter;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class LifterSettings : SettingsObject
    {
        ObservableCollection<LifterConfig> lifters_;
        public ObservableCollection<LifterConfig> Lifters
        {
            get => lifters_;
            set
            {
                // The old collection is kept so its handler can be detached after the swap. If the
                // same instance is assigned again, the handler is removed and re-added, which
                // leaves exactly one subscription.
                var oldValue = lifters_;
                this.RaiseAndSetIfChanged(ref lifters_, value);

                // Update our list behaviors
                if (oldValue != null)
                    oldValue.CollectionChanged -= Attachments_CollectionChanged;

                if (lifters_ != null)
                    lifters_.CollectionChanged += Attachments_CollectionChanged;
            }
        }

        private void Attachments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Lifters));
        }

        public LifterSettings()
        {
            // The constructor goes through the Lifters setter, so the empty starting list is
            // already wired to raise notifications.
            Version = 2;

            PersistanceType = SettingPersistanceType.Local;
            Type = SettingsType.User;
            Category = "machine";

            Name = "lifters";

            Lifters = new ObservableCollection<LifterConfig>();
        }
    }
}
