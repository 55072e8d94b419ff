/*
 * Tests Mint's start-up user popups and its recognition of programs from other post processors.
 * The popups test shows that a hidden message is skipped and that a popup once shown is not shown
 * again for the same settings. The post tests feed header lines to two metadata providers and
 * check the post name, version and update flags, or a null result for headers they do not accept.
 */
using System.Linq;
using Solsarel.Mint;
using Solsarel.Mint.Popups;
using Solsarel.Mint.Popups.Gui;
using Solsarel.Mint.Settings;
using Xunit;

namespace Solsarel.Tests.Mint
{
    /// <summary>
    /// The user popups shown at start and the recognition of programs from other posts.
    /// </summary>
    public class PopupAndPostTests
    {
        [Fact]
        public void EachUserPopupIsShownOnce()
        {
            using var rig = new MintRig();
            var settings = new UserPopupSettings();
            // Message 2 is marked hidden, so only 1 and 3 become active.
            settings.Popups.Add(new UserPopupHideMap { MessageId = 2, HideMessage = true });

            var first = new UserPopupsVm(rig.Scope.EditingVmCommonServices, settings);
            Assert.Equal(new[] { 1, 3 }, first.ActivePopups.Select(p => p.MessageId));

            // The same settings object is reused; the first view model has recorded 1 and 3 as
            // shown, so nothing is left.
            var second = new UserPopupsVm(rig.Scope.EditingVmCommonServices, settings);
            Assert.Empty(second.ActivePopups);
        }

        [Fact]
        public void GcmXr12ProgramsAreRecognisedAndOldOnesUpdated()
        {
            var provider = new GcmXr12NcPostMetaDataProvider();

            // Lower-case name and spaces around "=" are accepted; the name is reported
            // upper-cased.
            var current = provider.GetProgramMetaData(new[] { "post processor: gcm_xr12", "Post Version = 1.2" });
            Assert.Equal(("GCM_XR12", "1.2", false, false), (current.PostName, current.Version, current.NeedsAttachmentChangeUpdate, current.NeedsAttachmentVariableUpdate));

            // A header with no version line counts as old and needs both updates.
            var old = provider.GetProgramMetaData(new[] { "Post=GCM_XR12" });
            Assert.True(old.NeedsAttachmentChangeUpdate && old.NeedsAttachmentVariableUpdate);

            // A name followed by anything else is not this post, so the provider returns null.
            Assert.Null(provider.GetProgramMetaData(new[] { "Post=GCM_XR12 v2", "Post Version=1.2" }));
        }

        [Fact]
        public void TubeCamProgramsBeforeVersionTwoNeedTheirRotaryInverted()
        {
            // A TUBECAM 2 header is reported under the name CAMALOT, and version 1.6 needs
            // inversion.
            var old = new TubeCamNcPostMetaDataProvider(false).GetProgramMetaData(new[] { "POST=TUBECAM 2", "POST VERSION=1.6" });
            Assert.Equal(("CAMALOT", true, true), (old.PostName, old.NeedsAttachmentChangeUpdate, old.NeedsRotaryInversion));

            // A reversed machine rotary already matches the old programs.
            Assert.False(new TubeCamNcPostMetaDataProvider(true).GetProgramMetaData(new[] { "POST=CAMALOT", "POST VERSION=1.7" }).NeedsRotaryInversion);
            // From version 2.0 no inversion is needed even on a normal rotary.
            Assert.False(new TubeCamNcPostMetaDataProvider(false).GetProgramMetaData(new[] { "POST=CAMALOT", "POST VERSION=2.0" }).NeedsRotaryInversion);
            // A header from an unrelated post gives null.
            Assert.Null(new TubeCamNcPostMetaDataProvider(false).GetProgramMetaData(new[] { "POST=SHEETCAM" }));
        }
    }
}
