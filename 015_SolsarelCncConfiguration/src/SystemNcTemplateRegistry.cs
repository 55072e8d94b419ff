using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Concrete <see cref="ISystemNcTemplateRegistry"/>: an in-memory map of
    /// <c>kind-id -> template body</c>. It is built from a templates directory
    /// (<see cref="TemplateExtension"/> files) or from an in-memory collection.
    /// </summary>
    public class SystemNcTemplateRegistry : ISystemNcTemplateRegistry
    {
        /// <summary>File extension for packaged system-nc templates.</summary>
        public const string TemplateExtension = ".ngc.tmpl";

        /// <inheritdoc />
        public IReadOnlyCollection<string> KnownKinds => templates_.Keys.ToList().AsReadOnly();

        /// <summary>
        /// Kind ids are case-sensitive, so "Circle" and "circle" are separate.
        /// </summary>
        private readonly Dictionary<string, string> templates_ = new(StringComparer.Ordinal);

        /// <summary>
        /// Reads every <see cref="TemplateExtension"/> file in <paramref name="directory"/>,
        /// keying each by its kind-id (the filename with the extension stripped).
        /// </summary>
        public SystemNcTemplateRegistry(string directory)
        {
            // A blank path is reported as ArgumentNullException even when it is not null.
            if (string.IsNullOrWhiteSpace(directory))
                throw new ArgumentNullException(nameof(directory));
            if (!Directory.Exists(directory))
                throw new DirectoryNotFoundException($"Template directory '{directory}' does not exist.");

            // Only the top directory is searched, with no subfolders.
            foreach (var file in Directory.GetFiles(directory, "*" + TemplateExtension))
            {
                var kindId = StripTemplateExtension(Path.GetFileName(file));
                // Indexer assignment: if two files strip to the same id, the later one silently
                // overwrites the earlier.
                templates_[kindId] = File.ReadAllText(file);
            }
        }

        /// <summary>Builds a registry from an in-memory collection of (kind-id, body) pairs.</summary>
        public static SystemNcTemplateRegistry FromMemory(IEnumerable<KeyValuePair<string, string>>? entries)
        {
            var reg = new SystemNcTemplateRegistry();
            if (entries != null)
            {
                foreach (var kvp in entries)
                    reg.templates_[kvp.Key] = kvp.Value;
            }
            return reg;
        }

        /// <summary>
        /// Used only by FromMemory, to begin with an empty map.
        /// </summary>
        private SystemNcTemplateRegistry() { }

        /// <inheritdoc />
        public bool TryGetTemplate(string kindId, out string templateBody)
        {
            // Checked before the lookup, because Dictionary.TryGetValue throws on a null key.
            if (kindId == null)
            {
                templateBody = null!;
                return false;
            }
            return templates_.TryGetValue(kindId, out templateBody!);
        }

        /// <summary>
        /// Two extensions are stripped. A name like "a.b.ngc.tmpl" gives "a.b".
        /// </summary>
        private static string StripTemplateExtension(string filename)
        {
            // 'circle.ngc.tmpl' -> Path.GetFileNameWithoutExtension gives 'circle.ngc'
            // -> strip the remaining '.ngc' too.
            var without = Path.GetFileNameWithoutExtension(filename); // circle.ngc
            return Path.GetFileNameWithoutExtension(without);         // circle
        }
    }
}
