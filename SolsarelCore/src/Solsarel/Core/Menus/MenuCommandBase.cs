using System;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Command;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// A menu command that hands a command object to its handler; it is enabled while the handler
    /// is. Subclasses build the command in Execute.
    /// </summary>
    public abstract class MenuCommandBase<T> : ReactiveObject, IMenuCommand
    {
        private bool enabled_;
        private string title_;
        private string tooltip_;
        private string tooltipDetails_;
        private string iconKey_;
        private double titleMinWidth_;

        protected MenuCommandBase(ICommandHandler<T> commandHandler)
        {
            CommandHandler = commandHandler ?? throw new ArgumentNullException(nameof(commandHandler));
            enabled_ = commandHandler.Enabled;
            EnabledObs = commandHandler.EnabledObs ?? Observable.Return(commandHandler.Enabled);
            // The entry lives as long as its handler, so the subscription is never ended.
            EnabledObs.Subscribe(enabled => Enabled = enabled);
        }

        public ICommandHandler<T> CommandHandler { get; }

        public IObservable<bool> EnabledObs { get; }

        public bool Enabled
        {
            get => enabled_;
            protected set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }

        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        public string Tooltip
        {
            get => tooltip_;
            set => this.RaiseAndSetIfChanged(ref tooltip_, value);
        }

        public string TooltipDetails
        {
            get => tooltipDetails_;
            set => this.RaiseAndSetIfChanged(ref tooltipDetails_, value);
        }

        public string IconKey
        {
            get => iconKey_;
            set => this.RaiseAndSetIfChanged(ref iconKey_, value);
        }

        public double TitleMinWidth
        {
            get => titleMinWidth_;
            set => this.RaiseAndSetIfChanged(ref titleMinWidth_, value);
        }

        public abstract void Execute();
    }
}
