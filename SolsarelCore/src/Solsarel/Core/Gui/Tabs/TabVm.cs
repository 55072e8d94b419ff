using ReactiveUI;

namespace Solsarel.Core.Gui.Tabs
{
    /// <summary>
    /// A tab showing a view model, with the title, icon and tooltip of its header.
    /// </summary>
    public class TabVm : ReactiveObject
    {
        private string title_;
        private string iconKey_;
        private string tooltip_;

        public TabVm(VmBase viewModel)
        {
            ViewModel = viewModel;
        }

        public VmBase ViewModel { get; }

        public string Title
        {
            get => title_;
            set => this.RaiseAndSetIfChanged(ref title_, value);
        }

        public string IconKey
        {
            get => iconKey_;
            set => this.RaiseAndSetIfChanged(ref iconKey_, value);
        }

        public string Tooltip
        {
            get => tooltip_;
            set => this.RaiseAndSetIfChanged(ref tooltip_, value);
        }
    }
}
