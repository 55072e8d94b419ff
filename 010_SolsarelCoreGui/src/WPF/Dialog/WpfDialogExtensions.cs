/*
 * Formats the extensions of a FileExtensionDescriptor as a translated file dialog filter.
 */
using System;

using Solsarel.Core.Files;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui.WPF.Dialog
{
    public static class WpfDialogExtensions
    {
        /// <summary>
        /// Extensions[0] is read unconditionally, so at least one extension is required. Example:
        /// description "Text" with [".txt", ".log"] gives "Text (*.txt; *.log)|*.txt; *.log".
        /// </summary>
        public static String GetStringFilter(this FileExtensionDescriptor desc, ITranslationProvider translator)
        {
            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("*" + desc.Extensions[0]);
            for (int i = 1; i < desc.Extensions.Count; i++)
            {
                stringBuilder.Append("; *" + desc.Extensions[i]);
            }

            var result = stringBuilder.ToString();

            return translator.Translate(desc.FileTypeDescription) + " (" + result + ")|" + result;
        }
    }
}
