/*
 * A read-only view of the current plasma technology selection and material profile, with change
 * notification.
 */
using Solsarel.Core.Units;
using System.ComponentModel;

namespace Solsarel.Tech.Plasma
{
    public interface IPlasmaTechSelectionProvider : INotifyPropertyChanged
    {
        #region Public Properties

        PlasmaTechSelectionState TechSelection { get; }

        MaterialProfileType MaterialProfile { get; }
        #endregion
    }
}
