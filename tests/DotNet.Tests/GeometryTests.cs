/*
 * Checks the angle and ellipse helpers of APTranslate, and the offset bookkeeping of
 * RelatedPointHelper, on screen coordinates where y grows downwards. The expected values show
 * angles counted anticlockwise from the positive x axis, with up as positive. A point on an
 * ellipse with centre (cx, cy) and radii a and b lands at cx + a·cos θ, cy − b·sin θ.
 */
using System;
using System.Drawing;
using DotNet.Utilities;
using Xunit;

namespace DotNet.Tests
{
    public class GeometryTests
    {
        [Fact]
        public void AngleByRectSizeFollowsTheQuadrantAndGivesTheDefaultAtTheCentre()
        {
            // The centre of a 100 by 100 rectangle is (50, 50), and (50, 0) lies straight above
            // it, so the angle is π/2. Going round, the corners give π/4 (top right), 7π/4 (bottom
            // right) and 5π/4 (bottom left).
            Assert.Equal(Math.PI / 2, APTranslate.CalculateAngleOfPointByRectSize(new Point(50, 0), 100, 100), 9);
            Assert.Equal(Math.PI / 4, APTranslate.CalculateAngleOfPointByRectSize(new Point(100, 0), 100, 100), 9);
            Assert.Equal(Math.PI * 1.75, APTranslate.CalculateAngleOfPointByRectSize(new Point(100, 100), 100, 100), 9);
            Assert.Equal(Math.PI * 1.25, APTranslate.CalculateAngleOfPointByRectSize(new Point(0, 100), 100, 100), 9);
            // A point at the centre has no direction, so the optional last argument, 7.5, comes
            // back unchanged.
            Assert.Equal(7.5, APTranslate.CalculateAngleOfPointByRectSize(new Point(50, 50), 100, 100, 7.5));
        }

        [Fact]
        public void AngleByCenterPointCountsUpwardsInBothForms()
        {
            // With centre (0, 10), the point (10, 0) is 10 to the right and 10 up, so the angle is
            // π/4. The overloads that take a Point and those that take separate x and y agree.
            Assert.Equal(Math.PI / 4, APTranslate.CalculateAngleOfPointByCenterPoint(new Point(10, 0), 0, 10), 9);
            Assert.Equal(Math.PI * 0.75, APTranslate.CalculateAngleOfPointByCenterPoint(-10, 0, 0, 10), 9);
            Assert.Equal(Math.PI * 1.25, APTranslate.CalculateAngleOfPointByCenterPoint(-10, 20, 0, 10), 9);
            Assert.Equal(Math.PI * 1.75, APTranslate.CalculateAngleOfPointByCenterPoint(new Point(10, 20), 0, 10), 9);
        }

        [Fact]
        public void PointOnTheEllipseInRadiansAndDegrees()
        {
            // With false the angle is in degrees: 90° puts the point b = 50 above the centre, at
            // (100, 50).
            Assert.Equal(new Point(100, 50), APTranslate.CalculatePointOfByArc(100, 100, 100, 50, 90, false));
            Assert.Equal(new Point(200, 100), APTranslate.CalculatePointOfByArc(100, 100, 100, 50, 0));
            // A zero horizontal radius gives back the centre itself here.
            Assert.Equal(new Point(100, 100), APTranslate.CalculatePointOfByArc(100, 100, 0, 50, 1));
            // The X and Y forms take radians unless the flag is false. cos(π/2) = 0 leaves x at
            // 100, and cos 180° = −1 gives 100 − 100 = 0.
            Assert.Equal(100, APTranslate.CalculatePointOfByArcX(100, 100, 100, 50, Math.PI / 2), 9);
            Assert.Equal(0, APTranslate.CalculatePointOfByArcX(100, 100, 100, 50, 180, false), 9);
            Assert.Equal(50, APTranslate.CalculatePointOfByArcY(100, 100, 100, 50, Math.PI / 2), 9);
            // sin 270° = −1, so y = 100 − 50·(−1) = 150.
            Assert.Equal(150, APTranslate.CalculatePointOfByArcY(100, 100, 100, 50, 270, false), 9);
        }

        [Fact]
        public void ArcRectDependsOnTheQuadrantsAndOnPieOrArc()
        {
            var cp = new Point(100, 100);
            var start = APTranslate.CalculatePointOfByArc(100, 100, 100, 50, 10, false);
            var sweep = APTranslate.CalculatePointOfByArc(100, 100, 100, 50, 80, false);
            // Both ends lie in the first quadrant. As a pie, the rectangle runs from the centre to
            // the start's x, and from the sweep's y down to the centre's y. As an arc, it only
            // bounds the two end points.
            Assert.Equal(new Rectangle(100, sweep.Y, start.X - 100, 100 - sweep.Y), APTranslate.GetArcRect(100, 50, 10, 80, true, cp, start, sweep));
            Assert.Equal(new Rectangle(sweep.X, sweep.Y, start.X - sweep.X, start.Y - sweep.Y), APTranslate.GetArcRect(100, 50, 10, 80, false, cp, start, sweep));
            // an end before the start wraps round the whole ellipse
            Assert.Equal(new Rectangle(0, 50, 200, 100), APTranslate.GetArcRect(100, 50, 80, 10, true, cp, sweep, start));
            var third = APTranslate.CalculatePointOfByArc(100, 100, 100, 50, 200, false);
            // From 10° to 200° the arc passes the top and the leftmost point of the ellipse, so
            // the rectangle reaches y = 50 and x = 0.
            Assert.Equal(new Rectangle(0, 50, start.X, third.Y - 50), APTranslate.GetArcRect(100, 50, 10, 200, true, cp, start, third));
            // A negative start angle gives an empty rectangle.
            Assert.Equal(new Rectangle(), APTranslate.GetArcRect(100, 50, -100, 80, true, cp, start, sweep));
        }

        [Fact]
        public void RelatedPointKeepsOnlyPositiveOffsetsAndTranslates()
        {
            var helper = new RelatedPointHelper();
            // The first pair gives offsets of 3 and 4. The second pair would give −1 and 4, but
            // the X offset stays 3, so a negative offset is not saved.
            helper.SaveOffset(new Point(10, 10), new Point(13, 14));
            helper.SaveOffset(5, 5, 4, 9);
            Assert.Equal(3, helper.OffSetX);
            Assert.Equal(4, helper.OffSetY);
            // Translation adds the offsets, so (1, 2) becomes (4, 6).
            Assert.Equal(new Point(4, 6), helper.GetTranslatedPos(new Point(1, 2)));
            Assert.Equal(4.5, helper.GetTranslatedPosX(1.5));
            Assert.Equal(5, helper.GetTranslatedPosY(1));
            // Scaling by 2 gives 6 and 8, and then adding (1, −1) gives 7 and 7.
            helper.ScaleOffset(2, 2);
            helper.AddOffset(1, -1);
            Assert.Equal(7, helper.OffSetX);
            Assert.Equal(7, helper.OffSetY);
        }
    }
}
