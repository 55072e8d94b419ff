/*
 * Gives repository views a ReactiveUserControl base whose ViewModel property is typed as
 * IUniqueEntityRepositoryVm.
 */
using Solsarel.Core;
using Solsarel.Core.Gui.Controls.WPF;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

public class UniqueEntityRepositoryViewBase : ReactiveUserControl<IUniqueEntityRepositoryVm>
{
}
