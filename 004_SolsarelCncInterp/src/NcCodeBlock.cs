/*
 * Holds one parsed line of NC source: its line number, offset, raw and normalized text, block type
 * and origin index, plus the motions it produced. Feeds are appended through AddFeed. BlockState
 * raises ReactiveUI change notifications, so observers can follow a block as its state changes.
 */
namespace Solsarel.Cnc.Interp
{
    using System.Collections.Generic;
    using System.Text;
    using ReactiveUI;

    public class NcCodeBlock : ReactiveObject
    {
        private NcCodeBlockState blockState_;

        public int LineNumber { get; set; }

        public long Offset { get; set; }

        public string LineContents { get; set; }

        public string NormalizedContents { get; set; }

        public string NormalizedComment { get; set; }

        public NcBlockType BlockType { get; set; }

        /// <summary>
        /// True only after AddFeed has run at least once, because MotionHistory stays null until
        /// the first feed.
        /// </summary>
        public bool BlockHadMotion => this.MotionHistory != null && this.MotionHistory.Count > 0;

        public List<NcFeed> MotionHistory { get; private set; }

        public int OriginIndex { get; set; }

        public NcCodeBlockState BlockState
        {
            get => blockState_;
            set
            {
                this.RaiseAndSetIfChanged(ref blockState_, value);
            }
        }

        /// <summary>
        /// Creates the list lazily, so a block without motion keeps MotionHistory null.
        /// </summary>
        public void AddFeed(NcFeed feed)
        {
            if (this.MotionHistory == null)
            {
                this.MotionHistory = new List<NcFeed>();
            }

            this.MotionHistory.Add(feed);
        }

        /// <summary>
        /// Writes the line number, then the raw and normalized text with their lengths, skipping
        /// either text when it is null.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine($"Block on Line {this.LineNumber}");
            if (this.LineContents != null)
            {
                sb.AppendLine($"Raw Content ({LineContents.Length}): {LineContents}");
            }

            if (this.NormalizedContents != null)
            {
                sb.AppendLine($"Normalized ({NormalizedContents.Length}): {NormalizedContents}");
            }

            return sb.ToString();
        }
    }
}
