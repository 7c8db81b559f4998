/* MathExt's 16.16 math, through the spline, the collision polygon and midp.Math that rest on it. */
using common;
using nf9_xna;
using Xunit;

namespace nf9xna.Tests
{
    public class MathExtTests
    {
        /// <summary>
        /// ONE is 1.0 in 16.16 fixed point, so 15 * ONE stands for 15.0 and a tolerance of 700 is
        /// about 0.01.
        /// </summary>
        const int ONE = 65536;

        [Fact]
        public void SplineMeasuresTracksAndMapsWorldPointsOntoIt()
        {
            // Three nodes at x = 0, 10 and 20 with every other coordinate zero give a straight
            // spline along x, so its measured length is 20 * ONE.
            NonUniformSpline spline = new NonUniformSpline();
            for (int i = 0; i < 3; i++)
                spline.addNode(10 * i * ONE, 0, 0, 0, 0, 0, 0);
            spline.buildSpline(false);
            Assert.Equal(20 * ONE, spline.getMaxDistance());

            int id = spline.startTracking();
            spline.setTrackingDistance(id, 15 * ONE);
            // On a straight spline along x, the point 15 units along lies at x = 15.
            Assert.InRange(spline.getTrackingPosition(id)[0], 15 * ONE - 700, 15 * ONE + 700);

            int[] coord = new int[2];
            // World point (5, 2): the test expects the distance along the spline in coord[1] and
            // the sideways offset in coord[0].
            spline.coordWorldToSpline(ref coord, 5 * ONE, 2 * ONE, 0);
            Assert.InRange(coord[1], 5 * ONE - 700, 5 * ONE + 700);
            Assert.InRange(coord[0], 2 * ONE - 700, 2 * ONE + 700);
        }

        /// <summary>
        /// A 4 by 4 square whose left side sits at x, so square(0) spans 0 to 4 on both axes.
        /// </summary>
        static TrackCollisionPolygon square(int x)
        {
            // Counter-clockwise with x to the right and z up, so each edge's CW normal points out.
            TrackCollisionPolygon p = new TrackCollisionPolygon(4);
            p.set(0, x, 0);
            p.set(1, x + 4, 0);
            p.set(2, x + 4, 4);
            p.set(3, x, 4);
            return p;
        }

        [Fact]
        public void CollisionPolygonsSeparateTouchAndContain()
        {
            TrackCollisionPolygon a = square(0);
            Assert.True(a.isPointWithin(2, 2));
            Assert.False(a.isPointWithin(5, 2));
            Assert.False(a.isPointWithin(2, -1));

            // square(2) overlaps a by 2 units; square(5) leaves a 1-unit gap after a's right side
            // at 4.
            Assert.True(TrackCollisionPolygon.testIntersection(a, square(2)));
            Assert.False(TrackCollisionPolygon.testIntersection(a, square(5)));

            // Touching along a's edge from vertex 1: reported, and that edge listed as parallel.
            sbyte[] edges = { 9, 9, 9, 9, 9 };
            Assert.True(TrackCollisionPolygon.testIntersection(a, square(4), ref edges));
            Assert.Equal(new sbyte[] { 1, -1, 9, 9, 9 }, edges);
        }

        [Fact]
        public void TrigWorksInRadiansAndYawInDegrees()
        {
            Assert.InRange(midp.Math.cos(3.1415927f), -1.0001f, -0.9999f);
            Assert.InRange(midp.Math.sin(1.5707964f), 0.9999f, 1.0001f);
            // atan2(1, -1) is 135 degrees, and atan2(-1, -1) is -135; results are in 16.16
            // degrees.
            Assert.InRange(MathExt.radiansToDegreesF(MathExt.Fatan2(ONE, -ONE)), 135 * ONE - 70, 135 * ONE + 70);
            Assert.InRange(MathExt.radiansToDegreesF(MathExt.Fatan2(-ONE, -ONE)), -135 * ONE - 70, -135 * ONE + 70);
            Assert.InRange(MathExt.getVectorYawDeg(ONE, 0, 0), 90 * ONE - 70, 90 * ONE + 70);
            // 102943 is pi/2 in 16.16 (1.5708 * 65536), the angle between the perpendicular +x and
            // -z unit vectors.
            Assert.InRange(MathExt.angleBetweenVectors3D(new[] { ONE, 0, 0 }, new[] { 0, 0, -ONE }), 102943 - 2, 102943 + 2);
            // sqrt(2) in 16.16 is 1.41421 * 65536 = 92681.9, so either rounding passes.
            Assert.InRange(MathExt.Fsqrt(2 * ONE), 92681, 92682);
        }
    }
}
