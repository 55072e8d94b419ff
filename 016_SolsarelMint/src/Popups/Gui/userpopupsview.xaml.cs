/*
 * Gives the popups list control a non-generic ReactiveUI base typed to UserPopupsVm.
 */
using System.Reactive.Disposables;
using ReactiveUI;

namespace Solsarel.Mint.Popups.Gui
{
    public class UserPopupsViewBase : ReactiveUserControl<UserPopupsVm> { }
}
