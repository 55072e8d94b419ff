/*
 * Holds the user's attachment preferences: the name of the default measuring attachment, plus two
 * observable lists of attachment configurations and attachment parameters. Each list property
 * re-raises its collection's add, remove, move and reset events as a change notification of the
 * property itself. Anyone watching the property by name therefore sees edits inside the list, not
 * only a whole-list swap. The constructor sets the storage metadata and then assigns empty lists
 * through the setters, so the forwarding is wired from the start.
 */
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Attachments;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Solsarel.Mint.Settings
{
    public class AttachmentSettings : SettingsObject
    {
        /// <summary>
        /// Default measuring attachment
        /// </summary>
        private const string DEFAULT_MEASURING_ATT = "Laser Pointer";
        /// <summary>
        /// Starts at the same constant the DefaultValue attribute names, so a fresh object and the
        /// declared default agree.
        /// </summary>
        private string defaultMeasuringAttachment_ = DEFAULT_MEASURING_ATT;
        [DefaultValue(DEFAULT_MEASURING_ATT)]
        public string DefaultMeasuringAttachment
        {
            get => defaultMeasuringAttachment_;
            set => this.RaiseAndSetIfChanged(ref defaultMeasuringAttachment_, value, nameof(DefaultMeasuringAttachment));
        }

        /// <summary>
        /// Known attachments
        /// </summary>
        private ObservableCollection<AttachmentConfig> attachments_;
        public ObservableCollection<AttachmentConfig> Attachments
        {
            get => attachments_;
            set
            {
                // The old instance is kept so it can be unhooked after the swap. If the same
                // instance is assigned again, it is unhooked and re-hooked, which leaves exactly
                // one handler attached.
                var oldObservableCollection = attachments_;
                this.RaiseAndSetIfChanged(ref attachments_, value, nameof(Attachments));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= Attachments_CollectionChanged;
                }

                if (attachments_ is not null)
                {
                    attachments_.CollectionChanged += Attachments_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Known attachment parameters
        /// </summary>
        private ObservableCollection<AttachmentParams> attachmentParameters_;
        public ObservableCollection<AttachmentParams> AttachmentParameters
        {
            get => attachmentParameters_;
            set
            {
                var oldObservableCollection = attachmentParameters_;
                this.RaiseAndSetIfChanged(ref attachmentParameters_, value, nameof(AttachmentParameters));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= AttachmentParameters_CollectionChanged;
                }

                if (attachmentParameters_ is not null)
                {
                    attachmentParameters_.CollectionChanged += AttachmentParameters_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Only structural changes to the list arrive here. A property edit inside an
        /// AttachmentConfig raises nothing.
        /// </summary>
        private void Attachments_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Attachments));
        }

        private void AttachmentParameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(AttachmentParameters));
        }

        public AttachmentSettings()
        {
            Version = 3; // Version 3 used reactive properties and changed default measuring attachment to string
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Category = "machine";
            Name = "attachments";

            // These are assigned through the properties rather than the fields, so the collection
            // handlers are attached.
            Attachments = new ObservableCollection<AttachmentConfig>();
            AttachmentParameters = new ObservableCollection<AttachmentParams>();
        }
    }
}
