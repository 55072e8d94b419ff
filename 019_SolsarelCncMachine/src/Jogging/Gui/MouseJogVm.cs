/*
 * View model for the mouse jog panel. It offers four feed fractions through a radio group and
 * pushes the selected one to every per-axis proxy. While the view is activated, it maps each
 * AxisJogController to a MouseAxisJogVm, sorts the proxies by axis index and binds them on the
 * dispatcher. It disposes proxies that leave the list. After each change set it builds a new
 * button layout from the injected factory and assigns the newly added proxies to it. Activation
 * subscriptions end on deactivation; Dispose frees only the feed list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    public class MouseJogVm
        : VmBase
        , IDisposable
    {
        private bool disposed_;

        /// <summary>
        /// Source list of axis controllers; the proxy collection and each new layout are both
        /// derived from it.
        /// </summary>
        public IObservableList<AxisJogController> AxisJogControllers { get; }

        public ReadOnlyObservableCollection<MouseAxisJogVm> AxisJogProxies
        {
            get
            {
                return axisJogProxies_;
            }
        }

        /// <summary>
        /// Built over the fixed feed list; its SelectedValue drives ActiveFeedPercentage on every
        /// proxy.
        /// </summary>
        public RadioButtonGroupVm JogFeedsRadioGroupVm
        {
            get;
        }

        public JogButtonLayoutVm JogButtonLayoutVm
        {
            get
            {
                return jogButtonLayoutVm_;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref jogButtonLayoutVm_, value);
            }
        }

        /// <summary>
        /// Filled once in the constructor and only read afterwards, through the radio group.
        /// </summary>
        private readonly SourceList<IDisplayableValue> availableJogFeeds_ = new SourceList<IDisplayableValue>();
        private ReadOnlyObservableCollection<MouseAxisJogVm> axisJogProxies_;
        private JogButtonLayoutVm jogButtonLayoutVm_;
        private readonly Func<IObservableList<AxisJogController>, JogButtonLayoutVm> layoutFactory_;

        /// <summary>
        /// Feed fractions of MouseAxisJogVm.ActiveFeedPercentage, labelled as whole percentages in
        /// the translator's culture, e.g. 0.05 shows as 5 percent.
        /// </summary>
        private static readonly double[] MOUSE_FEED_PERCENTAGES = { 0.05, 0.25, 0.50, 1.0 };

        public MouseJogVm(ISchedulerProvider schedulerProvider,
                          ITranslationProvider translator,
                          Func<IObservableList<AxisJogController>, JogButtonLayoutVm> layoutFactory,
                          IObservableList<AxisJogController> axes)
            : base(schedulerProvider, translator)
        {
            Title = Translator.Translate("Mouse Jog");

            layoutFactory_ = layoutFactory ?? throw new ArgumentNullException(nameof(layoutFactory));
            AxisJogControllers = axes ?? throw new ArgumentNullException(nameof(axes));

            // Edit applies all four additions as one change set.
            availableJogFeeds_.Edit((innerlist) =>
            {
                foreach (var pct in MOUSE_FEED_PERCENTAGES)
                {
                    var proxy = new DisplayableProxy<double>(pct, pct.ToString("P0", Translator.FormatProvider));
                    innerlist.Add(proxy);
                }
            });

            JogFeedsRadioGroupVm = new RadioButtonGroupVm(availableJogFeeds_.AsObservableList(), SchedulerProvider);

            // Everything subscribed here lives only while the view is active and is disposed on
            // deactivation.
            this.WhenActivated((CompositeDisposable disposables) =>
            {

                AxisJogControllers.Connect()
                                .Transform((x) => new MouseAxisJogVm(x, SchedulerProvider), transformOnRefresh: false)
                                .Sort(SortExpressionComparer<MouseAxisJogVm>.Ascending(x => x.AxisIndex))
                                .ObserveOn(SchedulerProvider.Dispatcher)
                                .Bind(out axisJogProxies_, 25)
                                .DisposeMany()
                                .Subscribe((changes) =>
                                {
                                    // A fresh layout is built for every change set, before that
                                    // set's added proxies are assigned to it.
                                    JogButtonLayoutVm = layoutFactory_(AxisJogControllers);

                                    foreach (var change in changes)
                                    {
                                        // Bulk adds carry their items in Range, while single adds
                                        // carry one item in Item.Current; other change reasons
                                        // assign nothing.
                                        if (change.Reason == ListChangeReason.AddRange)
                                        {
                                            foreach (var r in change.Range)
                                            {
                                                JogButtonLayoutVm.AssignProxy(r);
                                            }
                                        }
                                        else if (change.Reason == ListChangeReason.Add)
                                        {
                                            JogButtonLayoutVm.AssignProxy(change.Item.Current);
                                        }
                                    }
                                })
                                .DisposeWith(disposables);

                this.WhenAnyValue(x => x.JogFeedsRadioGroupVm.SelectedValue)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe((x) =>
                    {
                        // Only DisplayableProxy<double> selections are applied; null or any other
                        // value leaves current feeds unchanged.
                        if (x is DisplayableProxy<double> dpd)
                        {
                            foreach (var mv in AxisJogProxies)
                            {
                                mv.ActiveFeedPercentage = dpd.Value;
                            }
                        }
                    })
                    .DisposeWith(disposables);

            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent; releases the feed source list, while subscriptions made on activation are
        /// released by WhenActivated.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    availableJogFeeds_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
