using System;
using Solsarel.Cnc.Cam;
using Solsarel.Cnc.Cam.PostProcessor;
using Solsarel.Core.Units;
using Xunit;
using Xunit.Abstractions;

namespace Solsarel.Tests.Cam
{
    public class PostProcessorTests
    {
        private readonly ITestOutputHelper out_;
        public PostProcessorTests(ITestOutputHelper o) { out_ = o; }

        private static PathSegment Segment(MotionType motion, double x, double y, double z, double ny, double nz) =>
            new PathSegment { MotionType = motion, End = new PathPoint { Point = new Vector3(x, y, z), Normal = new Vector3(0, ny, nz) } };

        [Fact]
        public void Dump()
        {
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
            out_.WriteLine(post.GetProgramContentsAsString());
        }
    }
}
