/*
 * Declares contracts for view models that expose wizard insight data or generated program text,
 * plus the plot shape choices.
 */
using Solsarel.Tech.Plasma;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards;

public interface IWizardInsightSource
{
    WizardInsightVm? WizardInsight { get; }
}

public enum WizardInsightPlotKind
{
    Round,
    Rectangular
}

public interface IGeneratedProgramWizardVm
{
    string GeneratedNgcTitle { get; }
    string DebugProgramText { get; }
}
