/*
 * Supplies fallback render metadata: labels built from an object type and index, and one shared
 * tool profile for every attachment and tool number.
 */
namespace Solsarel.Cnc.Interp.Gui
{
    public class DefaultNcRenderMetadataResolver : INcRenderMetadataResolver
    {
        public string GetDisplayName(NcRenderObjectType type, int index)
        {
            switch (type)
            {
                case NcRenderObjectType.Attachment:
                    return $"Attachment {index}";
                case NcRenderObjectType.Tool:
                    return $"Tool {index}";
            }

            // Types other than Attachment and Tool get the bare index, so 3 gives "3".
            return index.ToString();
        }

        public string GetToolModelPath(int attachmentNumber, int toolNumber)
        {
            // Goes through the profile, so every number pair gives the same path.
            return GetToolRenderProfile(attachmentNumber, toolNumber).ModelPath;
        }

        public NcToolRenderProfile GetToolRenderProfile(int attachmentNumber, int toolNumber)
        {
            return NcToolRenderProfile.Default;
        }
    }
}
