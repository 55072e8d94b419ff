namespace Solsarel.Cnc.Interp
{
    using System.Collections.Generic;

    /// <summary>
    /// What is known about the post-processor that wrote a program, read from its comments: its
    /// name and version, the conversions the program needs before it runs, and extra entries such
    /// as a plasma tech reference.
    /// </summary>
    public class NcPostMetaData
    {
        public string PostName { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Characters that separate a key from its value in the program's comments.
        /// </summary>
        public char[] AssignmentOperators { get; set; } = new[] { '=' };

        public bool NeedsAttachmentVariableUpdate { get; set; }

        public bool NeedsAttachmentChangeUpdate { get; set; }

        public bool NeedsRotaryInversion { get; set; }

        /// <summary>
        /// Gives the point where a probe touches the stock, when the comments describe its shape.
        /// </summary>
        public IProbeHintProvider ProbeHinter { get; set; }

        public IList<object> MetaData { get; } = new List<object>();
    }
}
