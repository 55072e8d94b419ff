/*
 * Pairs a popup MessageId with a flag for whether that message is hidden.
 */
namespace Solsarel.Mint.Popups
{
    public class UserPopupHideMap
    {
        public int MessageId { get; set; }

        public bool HideMessage { get; set; }
    }
}
