namespace Solsarel.Mint.Settings.Gui
{
    /// <summary>
    /// Marks a view model as a page of the settings workspace; the bootstrapper gathers every one
    /// registered in the menu scope.
    /// </summary>
    public interface ISettingsVm
    {
    }
}
