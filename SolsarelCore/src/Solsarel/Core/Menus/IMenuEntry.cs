using System.ComponentModel;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// An entry of a menu or toolbar: what it shows and whether it is enabled.
    /// </summary>
    public interface IMenuEntry : INotifyPropertyChanged
    {
        bool Enabled { get; }

        string Title { get; }

        string Tooltip { get; }

        string TooltipDetails { get; }

        string IconKey { get; }

        double TitleMinWidth { get; }
    }
}
