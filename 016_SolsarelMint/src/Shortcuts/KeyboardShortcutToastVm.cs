/*
 * Turns keyboard command feedback into a toast that shows for two seconds. While activated, it
 * subscribes to the controller's CommandFeedback on the dispatcher. Each feedback item sets the
 * chord, action and result text, makes the toast visible and starts a fresh hide timer.
 * Deactivation ends the subscription and cancels any pending timer.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Mint.Settings.Gui;
using ReactiveUI;

namespace Solsarel.Mint.Shortcuts
{
    public class KeyboardShortcutToastVm : VmBase
    {
        readonly KeyboardController keyboardController_;
        /// <summary>
        /// Only one hide timer is live at a time; each new feedback replaces it, so the toast stays
        /// up for two seconds after the most recent shortcut.
        /// </summary>
        IDisposable hideTimer_;
        bool visible_;
        string chordText_;
        string actionText_;
        string resultText_;

        public bool Visible
        {
            get => visible_;
            private set => this.RaiseAndSetIfChanged(ref visible_, value);
        }

        public string ChordText
        {
            get => chordText_;
            private set => this.RaiseAndSetIfChanged(ref chordText_, value);
        }

        public string ActionText
        {
            get => actionText_;
            private set => this.RaiseAndSetIfChanged(ref actionText_, value);
        }

        public string ResultText
        {
            get => resultText_;
            private set => this.RaiseAndSetIfChanged(ref resultText_, value);
        }

        public KeyboardShortcutToastVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, KeyboardController keyboardController)
            : base(schedulerProvider, translator)
        {
            keyboardController_ = keyboardController ?? throw new ArgumentNullException(nameof(keyboardController));

            this.WhenActivated(disposables =>
            {
                keyboardController_.CommandFeedback
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(ShowFeedback)
                    .DisposeWith(disposables);

                // Cancels a pending hide on deactivation so the timer cannot set Visible after the
                // view is gone.
                Disposable.Create(() =>
                {
                    hideTimer_?.Dispose();
                    hideTimer_ = null;
                }).DisposeWith(disposables);
            });
        }

        void ShowFeedback(KeyboardCommandFeedback feedback)
        {
            if (feedback == null)
                return;

            // Cancelling the previous timer first keeps an earlier, still-running timer from
            // hiding the toast that is about to be shown.
            hideTimer_?.Dispose();

            ChordText = FormatChord(feedback.Chord);
            ActionText = feedback.ActionText;
            ResultText = feedback.ResultText;
            Visible = true;

            hideTimer_ = Observable.Timer(TimeSpan.FromSeconds(2.0), SchedulerProvider.Dispatcher)
                .Subscribe(_ => Visible = false);
        }

        /// <summary>
        /// Returns an empty string for a null or empty chord; otherwise sorts the key codes and
        /// joins their labels with " + ".
        /// </summary>
        static string FormatChord(KeyChord chord)
        {
            if (chord == null || chord.IsEmpty)
                return string.Empty;

            return string.Join(" + ", chord.KeyCodes.OrderBy(GetChordSortOrder).Select(InputBindingKeyboardPreviewVm.GetKeyLabel));
        }

        /// <summary>
        /// Ctrl, Shift and Alt sort first, in that order, and other keys follow by key code. For a
        /// chord of Alt, Ctrl and a key with code 65, the ranks are 2, 0 and 1065, so the text
        /// reads "Ctrl + Alt + " followed by that key's label.
        /// </summary>
        static int GetChordSortOrder(int keyCode)
        {
            switch (InputBindingKeyboardPreviewVm.GetKeyLabel(keyCode))
            {
                case "Ctrl":
                    return 0;
                case "Shift":
                    return 1;
                case "Alt":
                    return 2;
                default:
                    return 1000 + keyCode;
            }
        }
    }
}
