/*
 * Builds file dialog filter strings. Each descriptor becomes "description (patterns)|patterns",
 * and several descriptors are joined with '|' into one filter.
 */
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Files
{
    public static class FileExtensionDescriptorExtensions
    {
        /// <summary>
        /// The file dialog filter for the descriptors, e.g. "NGC File (*.ngc;*.txt)|*.ngc;*.txt",
        /// entries joined with '|', descriptions translated.
        /// </summary>
        public static string GetStringFilter(this IEnumerable<FileExtensionDescriptor> descriptors, ITranslationProvider translator)
        {
            // A null sequence gives an empty string and null entries are skipped. Two descriptors
            // give four '|'-separated parts.
            return string.Join("|", (descriptors ?? Enumerable.Empty<FileExtensionDescriptor>())
                .Where(d => d != null)
                .Select(d => d.GetStringFilter(translator)));
        }

        public static string GetStringFilter(this FileExtensionDescriptor descriptor, ITranslationProvider translator)
        {
            // Extensions already carry the dot, so ".ngc" becomes "*.ngc". An empty list gives
            // "description ()|".
            var patterns = string.Join(";", descriptor.Extensions.Select(e => "*" + e));
            // Without a translator the description is used as it stands.
            var description = translator != null ? translator.Translate(descriptor.FileTypeDescription) : descriptor.FileTypeDescription;
            return $"{description} ({patterns})|{patterns}";
        }
    }
}
