/*
 * Shows the user popup messages that the settings do not mark as hidden. The view model filters
 * the full popup list against the stored hide flags when it is constructed, and the view binds the
 * resulting list to its list box once activated. Each popup that is shown also gets a hide entry
 * appended to the settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using Solsarel.Mint.Settings;

namespace Solsarel.Mint.Popups.Gui;

public partial class UserPopupsView : UserPopupsViewBase
{
    public UserPopupsView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            this.OneWayBind(ViewModel, vm => vm.ActivePopups, view => view.lstPopups.ItemsSource)
                .DisposeWith(disposables);
        });
    }
}

public class UserPopupsVm : Core.Gui.VmBase
{
    private Core.Gui.EditingVmCommonServices services_;
    private readonly UserPopupSettings userPopupSettings_;

    public List<UserPopup> ActivePopups { get; } = new List<UserPopup>();

    public UserPopupsVm(Core.Gui.EditingVmCommonServices services, UserPopupSettings userPopupSettings) : base(services.SchedulerProvider, services.Translator)
    {
        services_ = services ?? throw new System.ArgumentNullException(nameof(services));
        userPopupSettings_ = userPopupSettings ?? throw new System.ArgumentNullException(nameof(userPopupSettings));

        var popups = new UserPopupList();
        foreach (var popup in popups.Popups)
        {
            // Entries are matched by MessageId and the first match wins. A popup with no stored
            // entry counts as not hidden.
            var existing = userPopupSettings_.Popups.FirstOrDefault(x => x.MessageId == popup.MessageId);
            if (existing == null || !existing.HideMessage)
            {
                ActivePopups.Add(popup);
                // This is appended for every shown popup, including one whose stored entry already
                // existed with HideMessage false.
                var map = new UserPopupHideMap { MessageId = popup.MessageId, HideMessage = true };
                userPopupSettings_.Popups.Add(map);
            }
        }
    }
}
