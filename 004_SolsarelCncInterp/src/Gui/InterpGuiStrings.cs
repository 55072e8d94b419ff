/*
 * Holds fixed display text for the NGC import and viewer screens, plus the file-type filter used
 * for NGC files.
 */
using System.Collections.Generic;
using Solsarel.Core.Files;

namespace Solsarel.Cnc.Interp.Gui
{
    public static class InterpGuiStrings
    {
        public const string NgcSubgroup = "Ngc";
        public const string ImportNgcFileTitle = "Import NGC";
        public const string ImportNgcFileTooltipDetail = "Load an NGC file into the active workspace";
        public const string AutoDefaultProgramTitle = "No Program Loaded";
        public const string GraphicViewerTitle = "Graphical Viewer";
        public const string UserSelectedBlockTitle = "Selected Block:";

        /// <summary>
        /// Built once and shared; the filter accepts both .ngc and .txt under the label "NGC File".
        /// </summary>
        public static FileExtensionDescriptor NgcFileExtensionDescriptor { get; } =
            new FileExtensionDescriptor("NGC File", new List<string>() { ".ngc", ".txt" });
    }
}
