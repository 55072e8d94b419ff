namespace Solsarel.Cnc.Interp.Gui
{
    /// <summary>
    /// Kinds of numbered objects the renderer asks display names and models for.
    /// </summary>
    public enum NcRenderObjectType
    {
        Attachment,
        Tool,
    }
}
