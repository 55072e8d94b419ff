using System;
using DynamicData;
using Solsarel.Cnc.Machine.Pose;

namespace Solsarel.Cnc.Machine.Offsets
{
    /// <summary>
    /// ActiveAxes tells which axis values in an offset apply; offsets are keyed by integer index.
    /// </summary>
    public interface IIndexedOffsetProvider<T>
    {
        AxisPresenceFlags ActiveAxes { get; }


        IObservable<AxisPresenceFlags> ActiveAxesObs { get; }

        T GetIndexedOffset(int index);


        T GetActiveOffset();


        IObservable<T> ActiveOffsetObs { get; }


        IObservableCache<T, int> Offsets { get; }
    }
}
