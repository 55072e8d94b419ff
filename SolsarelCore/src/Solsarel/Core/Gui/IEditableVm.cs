using System.ComponentModel;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A view model that edits one model object; ModelObject changes (with a property change)
    /// each time an edit replaces the model.
    /// </summary>
    public interface IEditableVm : INotifyPropertyChanged
    {
        object ModelObject { get; }

        /// <summary>
        /// Sets the model from outside; it must be of the editor's model type.
        /// </summary>
        void AssignModel(object model);
    }
}
