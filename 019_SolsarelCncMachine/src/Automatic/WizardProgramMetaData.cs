/*
 * Carries two settable boolean flags for a program, without behavior.
 */
namespace Solsarel.Cnc.Machine.Automatic
{
    public sealed class WizardProgramMetaData
    {
        public bool RequiresWorkProbeDown { get; set; }

        public bool SingleUseWizard { get; set; }
    }
}
