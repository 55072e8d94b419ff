using System.Collections.Generic;
using System.ComponentModel;
using DynamicData;

namespace Solsarel.Core
{
    /// <summary>
    /// A service that keeps a history of the entries it saw (notifications, MDI commands),
    /// bounded by <see cref="MaximumLogLength"/>.
    /// </summary>
    public interface ILoggingService<T> : INotifyPropertyChanged
    {
        int MaximumLogLength { get; set; }

        IObservableList<T> History { get; }

        /// <summary>Adds saved entries (e.g. restored from settings) to the history.</summary>
        void AppendRangeToHistory(IEnumerable<T> entries);

        void ClearHistory();
    }
}
