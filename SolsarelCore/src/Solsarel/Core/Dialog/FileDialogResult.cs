using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Core.Dialog
{
    /// <summary>
    /// The result of a file dialog and the chosen paths (none when cancelled).
    /// </summary>
    public class FileDialogResult : DialogResultStandard
    {
        public FileDialogResult(DialogResult result, IEnumerable<string> paths)
            : base(result)
        {
            Paths = (paths ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
        }

        public IReadOnlyList<string> Paths { get; }
    }
}
