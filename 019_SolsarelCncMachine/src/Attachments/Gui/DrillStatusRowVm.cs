/*
 * Shows one boolean as a title, a text chosen from two strings and an optional highlight flag.
 * Whenever the observable emits, the row refreshes on the dispatcher. The emitted value itself is
 * ignored: UpdateState rereads the getter, so the observable and the getter must track the same
 * value. Dispose ends the subscription.
 */
namespace Solsarel.Cnc.Machine.Attachments.Gui;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Reactive;
using ReactiveUI;

/// <summary>
/// Read-only current value row.
/// </summary>
public class DrillStatusRowVm : ReactiveObject, IDisposable
{
    private readonly Func<bool> getValue_;
    private readonly string trueText_;
    private readonly string falseText_;
    /// <summary>
    /// When false, Highlight stays false whatever the value.
    /// </summary>
    private readonly bool highlightWhenTrue_;
    private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
    private bool disposed_;
    private bool value_;
    private string valueText_ = string.Empty;
    private bool highlight_;

    public DrillStatusRowVm(
        ISchedulerProvider schedulerProvider,
        string title,
        IObservable<bool> valueObs,
        Func<bool> getValue,
        string trueText,
        string falseText,
        bool highlightWhenTrue)
    {
        if (schedulerProvider is null)
            throw new ArgumentNullException(nameof(schedulerProvider));
        if (valueObs is null)
            throw new ArgumentNullException(nameof(valueObs));

        Title = title ?? throw new ArgumentNullException(nameof(title));
        getValue_ = getValue ?? throw new ArgumentNullException(nameof(getValue));
        trueText_ = trueText ?? throw new ArgumentNullException(nameof(trueText));
        falseText_ = falseText ?? throw new ArgumentNullException(nameof(falseText));
        highlightWhenTrue_ = highlightWhenTrue;

        // StartWith guarantees at least one dispatcher refresh after subscribing, even if valueObs
        // never emits. Its value is discarded like every other emission.
        valueObs
            .StartWith(getValue_())
            .ObserveOn(schedulerProvider.Dispatcher)
            .Subscribe(_ => UpdateState())
            .DisposeWith(cleanup_);

        // Sets the properties synchronously so they are valid before the first dispatcher callback
        // runs.
        UpdateState();
    }

    public string Title { get; }

    public bool Value
    {
        get => value_;
        private set => this.RaiseAndSetIfChanged(ref value_, value);
    }

    public string ValueText
    {
        get => valueText_;
        private set => this.RaiseAndSetIfChanged(ref valueText_, value);
    }

    public bool Highlight
    {
        get => highlight_;
        private set => this.RaiseAndSetIfChanged(ref highlight_, value);
    }

    private void UpdateState()
    {
        var value = getValue_();

        Value = value;
        ValueText = value ? trueText_ : falseText_;
        // Example: with highlightWhenTrue true, a true value highlights and a false value does
        // not. With highlightWhenTrue false, Highlight is false for both.
        Highlight = highlightWhenTrue_ && value;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposed_) return;
        if (disposing) cleanup_.Dispose();

        disposed_ = true;
    }
}
