using Solsarel.Cnc.Machine.Automatic;

namespace Solsarel.Cnc.Machine.Launching
{
    public interface ITpShadowRemoteControl
    {
        /// <summary>
        /// Starts and arms capture in one call for the given run context.
        /// </summary>
        void StartAndArmTpShadow(TpShadowRunContext context);

        /// <summary>
        /// AlreadyStopped tells apart a receiver that was not running from one that closed now.
        /// </summary>
        TpShadowDisarmResult DisarmTpShadow();

        void CancelTpShadow();

        void CollectTpShadowEvidence(string bundleDirectory, string captureId);
    }

    public enum TpShadowDisarmResult
    {
        Closed,
        AlreadyStopped
    }
}
