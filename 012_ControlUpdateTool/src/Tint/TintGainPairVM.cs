/*
 * Edits one tint gain pair, a linear gain M and an offset B, through two range-limited text boxes.
 * On activation the boxes are filled from Model. Each user edit that differs from the stored value
 * replaces Model with a new TintGainPair and recomputes IsValid. AssignModel loads a pair from
 * outside the same way.
 */
using System;
using System.Reactive.Disposables;
using Solsarel.Core;
using Solsarel.Core.Gui;
using ReactiveUI;


namespace ControlUpdateTool.Tint;

public class TintGainPairVm : EditableVmBase<TintGainPair>
{
    #region Fields
    /// <summary>
    /// Shows at least one decimal and up to fifteen, so 2 displays as "2.0" and 0.125 as "0.125".
    /// </summary>
    private const string GAIN_FORMAT = "0.0##############";
    private const int GAIN_PRECISION = 15;
    private bool isValid_;
    #endregion

    #region Properties
    public TitledDoubleTextBoxVm LinearGainVm { get; private set; }
    public TitledDoubleTextBoxVm OffsetVm { get; private set; }

    public bool IsValid
    {
        get => isValid_;
        private set => this.RaiseAndSetIfChanged(ref isValid_, value);
    }
    #endregion

    #region Ctor
    public TintGainPairVm(EditingVmCommonServices editingVmCommonServices)
        : base(editingVmCommonServices)
    {
        // M may range from -1.1 up to double.MaxValue, while the offset box below is limited to -5
        // through 5.
        LinearGainVm = new(Translator.Translate("Linear (M)"), SchedulerProvider, Translator, -1.1d, double.MaxValue);
        LinearGainVm.SetValueFormat(GAIN_FORMAT, GAIN_PRECISION);

        OffsetVm = new(Translator.Translate("Offset (B)"), SchedulerProvider, Translator, -5, 5);
        OffsetVm.SetValueFormat(GAIN_FORMAT, GAIN_PRECISION);

        this.WhenActivated(disposables =>
        {
            // Fills the boxes with any model assigned before activation.
            UpdateVmsWithConfig(Model);

            // Watch for changes
            this.WatchVmValue(SchedulerProvider, x => x.LinearGainVm.UserInput.Value, linearGain =>
            {
                // A value within ScaledVariance of the stored M counts as unchanged, so Model is
                // kept and IsValid is not recomputed.
                if (linearGain.IsEqual(Model.M, LinearGainVm.ScaledVariance))
                    return;

                // Replaces the pair instead of changing it, keeping the current offset.
                Model = new(linearGain, Model.B);
                UpdateValid();
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.OffsetVm.UserInput.Value, offset =>
            {
                if (offset.IsEqual(Model.B, OffsetVm.ScaledVariance))
                    return;

                // Keeps the current M and swaps in the new offset.
                Model = new(Model.M, offset);
                UpdateValid();
            }, disposables);
        });
    }
    #endregion

    #region Methods
    private void UpdateValid()
    {
        if (Model is null)
        {
            IsValid = false;
        }
        else
        {
            // A zero slope is invalid: M of 0 gives false, while M of 0.5 gives true when
            // ScaledVariance is smaller than 0.5.
            IsValid = !Model.M.IsEqual(0, LinearGainVm.ScaledVariance);
        }
    }

    public override void AssignModel(TintGainPair model)
    {
        if (model is null)
            throw new ArgumentNullException(nameof(model));

        // Base stores the pair first, so the boxes are refreshed from the new Model.
        base.AssignModel(model);
        UpdateVmsWithConfig(Model);
    }

    private void UpdateVmsWithConfig(TintGainPair config)
    {
        // A null config leaves the boxes untouched, but validity is still recomputed.
        if (config is not null)
        {
            LinearGainVm.SetValue(config.M);
            OffsetVm.SetValue(config.B);
        }

        UpdateValid();
    }
    #endregion
}
