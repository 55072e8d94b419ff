namespace Solsarel.Cnc.Interp.Gui
{
    using System;

    /// <summary>
    /// The point of the program the user picked in an NC display.
    /// </summary>
    public interface INcDisplayUserSelectionProvider
    {
        NcSelection UserNcSelection { get; }

        IObservable<NcSelection> UserNcSelectionObs { get; }
    }
}
