/*
 * Translates jog distance shortcuts into values of JogController.MachineJogIncrement: -1 for
 * continuous jogging, or the catalog entry at the slot number minus one. Selection is always
 * enabled. A slot outside 1 to the catalog's count is ignored when selected and is described as
 * not configured.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// Maps the keyboard's jog distance shortcuts to the jog controller: continuous jogging, or
    /// slot 1 to 5 selecting the jog distances of JogIncrementCatalog in order.
    /// </summary>
    public class JogIncrementKeyboardController
    {
        private readonly JogController jogController_;

        public JogIncrementKeyboardController(JogController jogController)
        {
            jogController_ = jogController ?? throw new ArgumentNullException(nameof(jogController));
        }

        public IObservable<bool> SelectionEnabledObs => Observable.Return(true);

        public bool CanSelectContinuous() => true;

        public void SelectContinuous()
        {
            // -1 is the value that JogController treats as continuous jogging.
            jogController_.MachineJogIncrement = -1.0;
        }

        public static string GetContinuousFeedbackText() => "Jog continuous";

        public bool CanSelectSlot(int slot) => slot >= 1 && slot <= JogIncrementCatalog.DefaultIncrements.Count;

        public IObservable<bool> GetSlotEnabledObs(int slot) => Observable.Return(CanSelectSlot(slot));

        public void SelectSlot(int slot)
        {
            if (CanSelectSlot(slot))
            {
                // Slots count from 1, so slot 3 picks index 2, which is 0.1 in the default
                // catalog.
                jogController_.MachineJogIncrement = JogIncrementCatalog.DefaultIncrements[slot - 1];
            }
        }

        /// <summary>
        /// Invariant culture keeps the decimal point whatever the machine's locale, so slot 1 reads
        /// "Jog distance 0.001". An unknown slot, such as 6, gives "Jog distance slot 6".
        /// </summary>
        public string GetSlotFeedbackText(int slot) => CanSelectSlot(slot)
            ? "Jog distance " + JogIncrementCatalog.DefaultIncrements[slot - 1].ToString(CultureInfo.InvariantCulture)
            : "Jog distance slot " + slot;

        /// <summary>
        /// Slot 0 stands for continuous jogging.
        /// </summary>
        public string GetDisabledReason(int slot) => slot == 0 || CanSelectSlot(slot)
            ? "jog distance selection is not available"
            : "jog distance slot " + slot + " is not configured";
    }
}
