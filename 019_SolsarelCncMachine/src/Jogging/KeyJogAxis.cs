/*
 * Pairs one jog key entry with the axis jog controller it drives; a null for either is rejected.
 */
using System;

namespace Solsarel.Cnc.Machine.Jogging;

public class KeyJogAxis
{
    public KeyJogAxis(JogKeyEntry keyEntry, AxisJogController jogController)
    {
        JogKeyEntry = keyEntry ?? throw new ArgumentNullException(nameof(keyEntry));
        AxisJogController = jogController ?? throw new ArgumentNullException(nameof(jogController));
    }

    public AxisJogController AxisJogController { get; }

    public JogKeyEntry JogKeyEntry { get; }
}
