/*
 * Stores the list of update versions the user chose to ignore, as a global, machine-level setting
 * named "update-prompts".
 */
using System.Collections.ObjectModel;
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class UpdatePromptSettings : SettingsObject
    {
        ObservableCollection<string> ignoredVersions_;

        public UpdatePromptSettings()
        {
            Version = 1;

            PersistanceType = SettingPersistanceType.Global;
            Type = SettingsType.Machine;
            Name = "update-prompts";
            IgnoredVersions = new ObservableCollection<string>();
        }

        public ObservableCollection<string> IgnoredVersions
        {
            get => ignoredVersions_;
            // Moves the CollectionChanged handler from the old collection to the new one, so
            // adding or removing an ignored version raises PropertyChanged for IgnoredVersions
            // just as replacing the list does.
            set
            {
                var old = ignoredVersions_;
                this.RaiseAndSetIfChanged(ref ignoredVersions_, value);

                if (old != null)
                {
                    old.CollectionChanged -= IgnoredVersions_CollectionChanged;
                }

                if (ignoredVersions_ != null)
                {
                    ignoredVersions_.CollectionChanged += IgnoredVersions_CollectionChanged;
                }
            }
        }

        void IgnoredVersions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(IgnoredVersions));
        }
    }
}
