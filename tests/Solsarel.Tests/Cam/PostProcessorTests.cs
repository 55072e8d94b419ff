using System;
using System.Linq;
using Solsarel.Cnc.Cam;
using Solsarel.Cnc.Cam.PostProcessor;
using Solsarel.Core.Units;
using Xunit;

namespace Solsarel.Tests.Cam
{
    public class PostProcessorTests
    {
        private static PathSegment Segment(MotionType motion, double x, double y, double z, double ny, double nz) =>
            new PathSegment { MotionType = motion, End = new PathPoint { Point = new Vector3(x, y, z), Normal = new Vector3(0, ny, nz) } };

        [Fact]
        public void ShortTubePath_WritesModalWordsOnChange_AndTurnsTheTubeToEachNormal()
        {
            // A tube along X on a machine turning it about X (A), Z up; the path is in mm on a
            // tube of radius 25.4: a pierce on top, two feeds along it, then round to the -Y side.
            var context = new PostContext
            {
                ValidAxisMask = PostConstants.AxisMask.X | PostConstants.AxisMask.Y | PostConstants.AxisMask.Z | PostConstants.AxisMask.A,
                MachineUpVector = Vector3.UnitZ,
                MachineRotaryAxis = Vector3.UnitX,
                PartRotaryAxis = Vector3.UnitX,
                PartUp = Vector3.UnitZ,
                LinearFormat = new ValueFormat(4, 5),
                AngularFormat = new ValueFormat(3, 4),
                CurrentTool = ToolType.Plasma,
            };
            var post = new Jd2PostProcessor();
            post.OnStart(context);
            post.OnStartOperation(context);
            post.OnRapid(context, Segment(MotionType.Rapid, 0, 0, 25.4, 0, 1));
            post.OnMove(context, Segment(MotionType.LeadIn, 25.4, 0, 25.4, 0, 1));
            post.OnMove(context, Segment(MotionType.Feed, 50.8, 0, 25.4, 0, 1));
            post.OnMove(context, Segment(MotionType.Feed, 50.8, -25.4, 0, -1, 0));
            post.OnEndOperation(context);
            post.OnFinish(context);

            string[] lines = post.GetProgramContentsAsString().Split(Environment.NewLine).SkipWhile(l => l != "Units=inch").Skip(1).ToArray();
            Assert.Equal(new[]
            {
                "", "G54 G90 G40 G20 G17 G94", "G53 G00 Z0.0", "G64 P0.005 Q0.005",
                "", "(Tool name: Plasma)", "M106 P0 (Switch to Plasma)",
                "M150 P7 Q1", "G94 G00 X0.0000 Y0.0000 A0.000", "M151 P7 Q1",
                "", "(Pierce 1)", "Z[#<_hal[rapid-height]> + 1.0000]", "G15 Q1 Z#<_hal[pierce-height]>",
                "#<pdz>= [ #<_z> - #<_hal[pierce-height]> - 1.000 ]", "M104 P#<_hal[cut-voltage]>", "M103 (Torch On)",
                "o<poll_arc> call", "G04 P#<_hal[pierce-delay]>",
                "G01 Z[[ #<_hal[cut-height]> + #<pdz> ] + 1.0000] F#<_hal[cut-feed]>",
                "X1.0000", "M130 (THC On)", "X2.0000",
                // Round to the side: the point turns to the top, only A moves, in inverse time.
                "G93 A90.000 F[#<_hal[cut-feed]> * 0.707107]",
                "M105 (Torch Off)", "G53 G00 Z0.0", "M2 (Program end)", "",
            }, lines);
        }
    }
}
