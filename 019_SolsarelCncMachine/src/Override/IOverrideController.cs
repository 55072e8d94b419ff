using System.ComponentModel;

namespace Solsarel.Cnc.Machine.Override
{
    /// <summary>
    /// Scales are fractions where 1 is 100 percent; FeedScale is bounded by FeedScaleMax.
    /// </summary>
    public interface IOverrideController : INotifyPropertyChanged
    {
        bool Connected { get; }


        double RapidScale { get; set; }


        double FeedScale { get; set; }


        double FeedScaleMax { get; }
    }
}
