/*
 * Keeps the list of UserPopupHideMap entries. It raises PropertyChanged for Popups both when the
 * list is replaced and when items change inside it, using the same handler-moving pattern as
 * LifterSettings.
 */
using Solsarel.Cnc.Core;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Core;
using Solsarel.Mint.Popups;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Solsarel.Mint.Settings
{
    public class UserPopupSettings:SettingsObject
    {
        ObservableCollection<UserPopupHideMap> popups_;
        public ObservableCollection<UserPopupHideMap> Popups
        {
            get => popups_;
            set
            {
                // The handler is detached from the previous list after the swap, so a discarded
                // list can no longer raise Popups notifications. Reassigning the same list still
                // leaves exactly one handler.
                var oldValue = popups_;
                this.RaiseAndSetIfChanged(ref popups_, value);

                // Update our list behaviors
                if (oldValue != null)
                    oldValue.CollectionChanged -= Popups_CollectionChanged;

                if (popups_ != null)
                    popups_.CollectionChanged += Popups_CollectionChanged;
            }
        }

        private void Popups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Popups));
        }

        public UserPopupSettings() {
            Version = 1;

            PersistanceType = SettingPersistanceType.Local;
            Type = SettingsType.User;

            Name = "popups";

            // Assigned through the setter so the starting list is already wired to the handler.
            this.Popups = new ObservableCollection<UserPopupHideMap>();
        }
    }
}
