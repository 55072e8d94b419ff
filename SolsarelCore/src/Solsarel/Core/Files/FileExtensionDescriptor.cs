using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// A kind of file: its description for dialogs and its extensions (with the dot, e.g.
    /// ".jdptr").
    /// </summary>
    public class FileExtensionDescriptor
    {
        public string FileTypeDescription { get; }

        public List<string> Extensions { get; }

        public FileExtensionDescriptor(string fileTypeDescription, List<string> extensions)
        {
            FileTypeDescription = fileTypeDescription ?? string.Empty;
            Extensions = (extensions ?? new List<string>()).Select(x => x.ToLowerInvariant()).ToList();
        }

        /// <summary>True when the path ends with one of the extensions (any case).</summary>
        public bool Matches(string path)
        {
            var ext = System.IO.Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
            return Extensions.Contains(ext);
        }
    }
}
