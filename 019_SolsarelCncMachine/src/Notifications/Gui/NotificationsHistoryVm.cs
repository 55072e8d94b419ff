/*
 * Presents the notification history as a list of translated entry view models with a count-bearing
 * title and a clear-all command. On activation it binds the logging service's history change
 * stream, marshalled to the dispatcher, into a read-only collection of NotificationVm wrappers,
 * and follows the count to keep the title current; both subscriptions end when the view
 * deactivates. NotificationVm turns one Notification into translated message, details, type label,
 * icon key and clipboard text.
 */
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Solsarel.Cnc.Machine.Notifications.Gui
{
    public class NotificationsHistoryVm : VmBase, IHistoryVm
    {
        #region Members

        private readonly ILoggingService<Notification> notificationService_;
        /// <summary>
        /// Assigned only by Bind inside the activation block, so Entries is null until the view
        /// model is first activated.
        /// </summary>
        private ReadOnlyObservableCollection<VmBase> notificationsRo_;
        private VmBase selectedEntry_;

        #endregion

        #region Properties

        public string ClearAllTitle => Translator.Translate("Clear All");

        public ReadOnlyObservableCollection<VmBase> Entries => notificationsRo_;
        public ReactiveCommand<VmBase, Unit> DeleteEntry { get; }
        public ReactiveCommand<Unit, Unit> ClearAll { get; }

        public VmBase SelectedEntry
        {
            get => selectedEntry_;
            set => this.RaiseAndSetIfChanged(ref selectedEntry_, value);
        }

        #endregion

        public NotificationsHistoryVm(ILoggingService<Notification> notificationService, ISchedulerProvider schedulerProvider, ITranslationProvider translator) : base(schedulerProvider, translator)
        {
            if (notificationService == null)
                throw new ArgumentNullException(nameof(notificationService));

            this.notificationService_ = notificationService;
            // Clearing goes through the service; the list empties through the bound change stream
            // rather than directly.
            ClearAll = ReactiveCommand.Create(
                () => notificationService_.ClearHistory());

            this.WhenActivated(disposables =>
            {
                // Sets the title from the current count at activation; later counts come from
                // CountChanged.
                Title = GetTitleString(notificationService_.History.Count);

                // Null items are filtered out before wrapping, and DisposeMany disposes each
                // NotificationVm when it is removed or when the subscription ends.
                var d1 = notificationService_.History
                    .Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Where(x => x != null)
                    .Transform(x => (VmBase)new NotificationVm(SchedulerProvider, translator, x))
                    .Bind(out notificationsRo_)
                    .DisposeMany()
                    .Subscribe()
                    .DisposeWith(disposables);

                notificationService_.History.CountChanged
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(count =>
                    {
                        Title = GetTitleString(count);
                    })
                    .DisposeWith(disposables);
            });
        }

        private string GetTitleString(int count)
        {
            // For a count of 3 this yields the translated word followed directly by "(3)", with no
            // space.
            return Translator.Translate("Notifications") + $"({count})";
        }

        /// <summary>
        /// The explicit interface member exposes the Title inherited from VmBase.
        /// </summary>
        string IHistoryVm.Title => Title;
    }

    public class NotificationVm : VmBase, IClipboardTextProvider
    {
        private readonly Notification notification_;
        
        /// <summary>
        /// Message and Details are translated on every read, while TypeString and IconKind are
        /// fixed at construction.
        /// </summary>
        public string Message => Translator.Translate(notification_.Message);

        /// <summary>
        /// Whitespace-only details are treated as absent and give an empty string.
        /// </summary>
        public string Details => HasDetails ? Translator.Translate(notification_.Details) : string.Empty;

        public bool HasDetails => !string.IsNullOrWhiteSpace(notification_.Details);

        public string DetailsTitle => Translator.Translate("Details");

        public NotificationType Type => notification_.Type;
        public string TypeString { get; }
        public string IconKind { get; }

        /// <summary>
        /// Example: an error notification with details yields "[Error] message", then a newline and
        /// the details; without details the newline is omitted.
        /// </summary>
        public string ClipboardText => $"[{TypeString}] {Message}" + (HasDetails ? $"{Environment.NewLine}{Details}" : string.Empty);

        public NotificationVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, Notification notification) : base(schedulerProvider, translator)
        {
            this.notification_ = notification ?? throw new ArgumentNullException(nameof(notification));
            // Computed once from the notification type.
            TypeString = GetTypeString();
            IconKind = GetIconKindString();
        }

        private string GetTypeString()
        {
            switch (notification_.Type)
            {
                case NotificationType.Error:
                    return Translator.Translate(NotificationIconStrings.NotificationTypeError);
                case NotificationType.Text:
                    return Translator.Translate(NotificationIconStrings.NotificationTypeText);
                case NotificationType.Display:
                    return Translator.Translate(NotificationIconStrings.NotificationTypeDisplay);
                default:
                    // Types other than the three listed get a translated "Unknown" label.
                    return Translator.Translate("Unknown");
            }
        }

        private string GetIconKindString()
        {
            switch (notification_.Type)
            {
                case NotificationType.Error:
                    return NotificationIconStrings.NotificationErrorIconKind;
                case NotificationType.Display:
                    return NotificationIconStrings.NotificationDisplayIconKind;
                case NotificationType.Text:
                    return NotificationIconStrings.NotificationTextIconKind;
                default:
                    // Unlisted types get an empty icon key.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Icon kind keys are returned untranslated as IconKind, while type labels pass through the
        /// translator; "Information" serves as both a key and a label.
        /// </summary>
        private static class NotificationIconStrings
        {
            public const string NotificationErrorIconKind = "Alert";
            public const string NotificationDisplayIconKind = "MessageReply";
            public const string NotificationTextIconKind = "Information";
            public const string NotificationTypeError = "Error";
            public const string NotificationTypeText = "Information";
            public const string NotificationTypeDisplay = "Message";
        }
    }
}
