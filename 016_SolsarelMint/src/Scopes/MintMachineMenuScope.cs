/*
 * Extends the workspace menu scope with one settable set of common machine-control menu
 * contributions.
 */
using Solsarel.Cnc.Workspaces;
using Solsarel.Core.Menus;

namespace Solsarel.Mint.Scopes
{
    public class MintMachineMenuScope : WorkspaceMenuScope
    {
        /// <summary>
        /// Common machine-control menu contributions.
        /// </summary>
        public MenuContributionSet CommonMachineControlMenuContributions { get; set; }
    }
}
