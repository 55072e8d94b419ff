/*
 * Checks, in xUnit facts, how the viewer turns interpreter positions into the 3D library's points
 * and back, maps interpreter planes to viewer planes, and turns a render point by the B angle,
 * then how two comparers order entities. Entities come from At, which puts a point at a distance
 * along X with its own colour. Both comparers measure distance from an origin point. No test
 * shares state with another.
 */
using System.Collections.Generic;
using System.Drawing;
using devDept.Geometry;
using devDept.Velsadex;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Velsadex;
using Solsarel.Core.Numeric;
using Xunit;
using E3d = devDept.Velsadex.Entities;

namespace Solsarel.Tests.Velsadex
{
    /// <summary>
    /// The tool-path viewer's conversions between the interpreter's positions and the 3D library's
    /// points and planes, and the order part 001's comparers give entities.
    /// </summary>
    public class VelsadexTests
    {
        [Fact]
        public void PositionsAndPointsConvertOnXyzOnly()
        {
            Point3D point = new Position(1.5, -2, 3, 10, 20, 30, 4, 5, 6).GetPoint3d();

            Assert.Equal((1.5, -2.0, 3.0), (point.X, point.Y, point.Z));
            // The round trip keeps only X, Y and Z, and the other six axes come back as zero.
            Assert.Equal(new Position(1.5, -2, 3, 0, 0, 0, 0, 0, 0), point.GetPosition());
            // ValueEquals accepts a difference of 1e-9 but not 1e-7, and it is false against null.
            Assert.True(point.ValueEquals(new Point3D(1.5 + 1e-9, -2, 3)));
            Assert.False(point.ValueEquals(new Point3D(1.5 + 1e-7, -2, 3)));
            Assert.False(point.ValueEquals(null));
        }

        [Fact]
        public void InterpPlanesMapToTheViewerPlanesRotaryOrNot()
        {
            // Only the plane normals are compared, and a rotary interpreter plane maps to the same
            // viewer plane as a non-rotary one.
            Assert.Equal(Plane.XY.AxisZ, NcInterpPlane.XYRotary.GetEyePlane().AxisZ);
            Assert.Equal(Plane.XZ.AxisZ, NcInterpPlane.ZX.GetEyePlane().AxisZ);
            Assert.Equal(Plane.YZ.AxisZ, NcInterpPlane.YZRotary.GetEyePlane().AxisZ);
        }

        [Fact]
        public void RenderPointIsTurnedBackByTheRotaryAngleIntoThePartFrame()
        {
            // The post-processor writes XYZ turned by -B about Y; drawing turns it back by B.
            var position = new Position(10, 5, 0, 0, 90, 0);

            Position drawn = position.GetRotatedRenderPoint(false);
            Position drawnInverted = position.GetRotatedRenderPoint(true);

            // Worked case: (10, 5, 0) turned by B = 90 about Y gives (0, 5, -10), and the inverted
            // turn gives (0, 5, 10). Y and B do not change, and rounding to 9 places removes
            // floating-point error near zero.
            Assert.Equal((0.0, 5.0, -10.0), (System.Math.Round(drawn.X, 9), drawn.Y, System.Math.Round(drawn.Z, 9)));
            Assert.Equal((0.0, 5.0, 10.0), (System.Math.Round(drawnInverted.X, 9), drawnInverted.Y, System.Math.Round(drawnInverted.Z, 9)));
            Assert.Equal(90, drawn.B);
        }

        [Fact]
        public void ColorComparerPutsOpaqueByColourFirstThenTranslucentFarthestFirst()
        {
            var nearGlass = At(1, Color.FromArgb(100, Color.Red));
            var farGlass = At(9, Color.FromArgb(100, Color.Blue));
            var blue = At(5, Color.Blue);
            var red = At(2, Color.Red);
            var entities = new List<E3d.Entity> { nearGlass, red, farGlass, blue };

            entities.Sort(new EntityColorComparer(new Point3D(), new LayerKeyedCollection(), new MaterialKeyedCollection()));

            // Opaque entities come first, blue before red. Translucent ones follow, farthest
            // first: farGlass at 9, then nearGlass at 1.
            Assert.Equal(new[] { blue, red, farGlass, nearGlass }, entities);
        }

        [Fact]
        public void SortComparerTakesTranslucencyFromTheLayer()
        {
            var layers = new LayerKeyedCollection { new Layer("glass", Color.FromArgb(60, Color.Green)) };
            var nearGlassByLayer = At(2, Color.Black);
            // With byLayer, the black entity takes alpha 60 from the glass layer, so it counts as
            // translucent. At distance 2 it sorts after farGlass at 7.
            nearGlassByLayer.ColorMethod = colorMethodType.byLayer;
            nearGlassByLayer.LayerName = "glass";
            var farGlass = At(7, Color.FromArgb(100, Color.Blue));
            var opaque = At(1, Color.Red);
            var entities = new List<E3d.Entity> { nearGlassByLayer, farGlass, opaque };

            entities.Sort(new EntitySortComparer(new Point3D(), layers, new MaterialKeyedCollection()));

            Assert.Equal(new[] { opaque, farGlass, nearGlassByLayer }, entities);
        }

        private static E3d.Entity At(double distance, Color color)
        {
            // byEntity makes the entity's own colour and alpha decide its place unless a test
            // changes the method.
            return new E3d.Point(distance, 0, 0, 1) { Color = color, ColorMethod = colorMethodType.byEntity };
        }
    }
}
