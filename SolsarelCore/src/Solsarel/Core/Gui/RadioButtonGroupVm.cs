/*
 * Turns a list of displayable values into radio buttons and keeps one selection across them. A
 * button that becomes selected sets SelectedValue, and the SelectedValue setter then sets every
 * button's Selected from it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Solsarel.Core.Reactive;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A group of radio buttons, one for each value of the list. Selecting a button makes its
    /// value SelectedValue; setting SelectedValue selects its button and clears the others.
    /// </summary>
    public class RadioButtonGroupVm : ReactiveObject, IDisposable
    {
        private readonly IDisposable cleanup_;
        private readonly ReadOnlyObservableCollection<RadioButtonVm> buttons_;
        private IDisplayableValue selectedValue_;

        public RadioButtonGroupVm(IObservableList<IDisplayableValue> values, ISchedulerProvider schedulerProvider)
        {
            if (values == null) { throw new ArgumentNullException(nameof(values)); }
            if (schedulerProvider == null) { throw new ArgumentNullException(nameof(schedulerProvider)); }

            // Publish lets the bound Buttons and the selection watch below share one Transform, so
            // the watched buttons are the same objects as those in Buttons; Connect comes last,
            // after the watch is attached.
            var buttons = values.Connect()
                .Transform(x => new RadioButtonVm(x))
                .ObserveOn(schedulerProvider.Immediate)
                .Bind(out buttons_)
                .Publish();

            // Only a change to true counts, and the starting value is not seen, so clearing the
            // other buttons raises nothing back.
            var selection = buttons
                .WhenPropertyChanged(x => x.Selected, false)
                .Where(x => x.Value)
                .Subscribe(x => SelectedValue = x.Sender.Value);

            cleanup_ = new System.Reactive.Disposables.CompositeDisposable(selection, buttons.Connect());
        }

        public ReadOnlyObservableCollection<RadioButtonVm> Buttons => buttons_;

        public IDisplayableValue SelectedValue
        {
            get => selectedValue_;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedValue_, value);
                // This runs even when the value is unchanged. A value that is not among the
                // buttons, or null, clears them all; buttons added later start unselected.
                foreach (var button in buttons_)
                {
                    button.Selected = value != null && ReferenceEquals(button.Value, value);
                }
            }
        }

        public void Dispose()
        {
            cleanup_.Dispose();
        }
    }
}
