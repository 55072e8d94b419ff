namespace Solsarel.Cnc.Interp.Gui
{
    /// <summary>
    /// Gives the renderer the names of attachments and tools and the model each tool is drawn
    /// with.
    /// </summary>
    public interface INcRenderMetadataResolver
    {
        string GetDisplayName(NcRenderObjectType type, int index);

        string GetToolModelPath(int attachmentNumber, int toolNumber);

        NcToolRenderProfile GetToolRenderProfile(int attachmentNumber, int toolNumber);
    }
}
