/*
 * Defines the built-in popup messages as UserPopup subclasses whose constructors fill the
 * protected-set properties, and collects one instance of each in UserPopupList. Each subclass
 * carries its own MessageId, 1 to 3, which tells the messages apart. Icon must name a
 * PackIconMaterialKind member for the view to show it, and an empty or null Hyperlink keeps the
 * link row hidden.
 */
using System.Collections.Generic;

namespace Solsarel.Mint.Popups
{
    public class PopupProNestTorchDive : UserPopup
    {
        public PopupProNestTorchDive()
        {
            MessageId = 3;
            Icon = "Information";
            MessageTitle = "This update is a hotfix for the ProNest code generation issue.";
            MessageText = @"ProNest Users - This update helps in the invalid THC enabled state before
a pierce that is being generated after the first cut in a nest.
Please help us get a proper fix by reporting the code generation issue to Hypertherm Tech Support.";
            HyperlinkMessage = string.Empty;
            Hyperlink = string.Empty;
        }
    }

    public class PopupOhmicTechBulletinMPR2 : UserPopup
    {
        public PopupOhmicTechBulletinMPR2()
        {
            MessageId = 2;
            Icon = "Information";
            MessageTitle = "An important tech bulletin has been released for MPR2, XR6, and XR12 machines.";
            MessageText = @"An important tech bulletin has been released regarding
the ohmic probing system and Hypertherm Powermax Compatibility.";
            HyperlinkMessage = "You can download the bulletin at:";
            Hyperlink = "https://apps.example/xr_mpr2_ohmic_tech_bulletin.pdf";
        }
    }

    public class PopupV440Update : UserPopup
    {
        public PopupV440Update()
        {
            // HyperlinkMessage and Hyperlink are never assigned here, so they stay null; the view
            // treats null like empty and hides the link row.
            MessageId = 1;
            Icon = "Information";
            MessageTitle = "A major change has been applied with this update";
            MessageText = @"1) It is no longer an Emergency Stop condition when a head breakaway has been detected.
    This removes the requirement to rehome the machine when a head breakaway occurs.
    If the breakaway causes an amplifier fault, it is still required to rehome the machine before continuing.
2) The default measurement attachment is the laser pointer. You may change this default in the Settings Workspace.";
        }
    }

    /// <summary>
    /// Setters are protected, so content can only be set by a subclass constructor, and callers see
    /// it as read-only.
    /// </summary>
    public class UserPopup
    {
        public int MessageId { get; protected set; }
        public string MessageTitle { get; protected set; }
        public string MessageText { get; protected set; }
        public string HyperlinkMessage { get; protected set; }
        public string Hyperlink { get; protected set; }
        public string Icon { get; protected set; }
    }

    public class UserPopupList
    {
        /// <summary>
        /// Holds the messages in ascending MessageId order, 1, 2, 3; a new popup subclass reaches
        /// this list only if an instance is added here.
        /// </summary>
        public List<UserPopup> Popups = new List<UserPopup>
        {
            new PopupV440Update(),
            new PopupOhmicTechBulletinMPR2(),
            new PopupProNestTorchDive()
        };
    }
}
