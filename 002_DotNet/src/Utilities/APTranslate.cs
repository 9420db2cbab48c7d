/*
 * Converts between points and angles around a centre in screen coordinates, where Y grows
 * downward, and works out bounding boxes of elliptical arcs. The angle methods return radians
 * counterclockwise from the positive X axis, within [0, 2π). Each one picks the quadrant and adds
 * asin or acos of the horizontal distance over the radius to a quarter-turn offset. The point
 * methods work the other way. Given an angle and an ellipse's horizontal half-axis la and vertical
 * half-axis lb, they return the ellipse point in that direction. GetArcRect takes angles in
 * degrees and picks a bounding rectangle from the quadrants of its two angles; the methods are
 * static and share no state.
 */
using System;
using System.Drawing;

namespace DotNet.Utilities
{
    public class APTranslate
    {
        /// <summary>
        /// Measures the angle of pt around the middle of a width × height area. A point exactly on
        /// the middle has no direction, so defauletResult is returned instead of dividing zero by
        /// zero.
        /// </summary>
        public static double CalculateAngleOfPointByRectSize(Point pt, int width, int height,double defauletResult=0)
        {
            // qy here is centre minus pt.Y, so positive means above the centre on screen, as in
            // CalculateAngleOfPointByCenterPoint.
            double qy = height / 2.0 - pt.Y;
            double qx = pt.X - width / 2.0;
            double qp = Math.Sqrt(Math.Pow(pt.Y - height / 2.0, 2) + Math.Pow(pt.X - width / 2.0, 2));
            if (qp == 0)
            {
                return defauletResult;
            }
            // Each branch folds the quadrant into a base offset plus acos or asin of
            // |dx|/distance. Example: width=height=100, pt=(50,0) gives qy=50, qx=0, so
            // asin(0)+π/2 = π/2.
            if (qy >= 0)
            {
                // Upper-right, including the right half of the horizontal axis: acos of |dx|/r
                // runs from 0 on the axis toward π/2 near straight up.
                if (qx > 0)
                    return Math.Acos(Math.Abs(pt.X - width / 2.0) / Math.Abs(Math.Sqrt(Math.Pow(pt.Y - height / 2.0, 2) + Math.Pow(pt.X - width / 2.0, 2))));
                else
                    return Math.Asin(Math.Abs(pt.X - width / 2.0) / Math.Abs(Math.Sqrt(Math.Pow(pt.Y - height / 2.0, 2) + Math.Pow(pt.X - width / 2.0, 2)))) + 0.5 * Math.PI;
            }
            else
            {
                // Below the centre with dx > 0, the angle runs from near 1.5π toward 2π at the
                // right axis. A point straight below has qx = 0 and takes the last branch instead,
                // giving acos(0) + π = 1.5π, so the two sides meet.
                if (qx > 0)
                    return Math.Asin(Math.Abs(pt.X - width / 2.0) / Math.Abs(Math.Sqrt(Math.Pow(pt.Y - height / 2.0, 2) + Math.Pow(pt.X - width / 2.0, 2)))) + 1.5 * Math.PI;
                else
                    return Math.Acos(Math.Abs(pt.X - width / 2.0) / Math.Abs(Math.Sqrt(Math.Pow(pt.Y - height / 2.0, 2) + Math.Pow(pt.X - width / 2.0, 2)))) + Math.PI;
            }
        }
        /// <summary>
        /// Same quadrant split as CalculateAngleOfPointByRectSize, but around an explicit centre.
        /// Example: centre (0,0), pt (−3,−4) gives qy = 4 and qx = −3, so asin(3/5) + π/2 ≈ 2.214
        /// rad, up and to the left on screen.
        /// </summary>
        public static double CalculateAngleOfPointByCenterPoint(Point pt, double cx, double cy)
        {
            double qy = cy - pt.Y;
            double qx = pt.X - cx;
            // There is no zero-distance check here, unlike CalculateAngleOfPointByRectSize. A
            // point equal to the centre lands in the second branch, and 0/0 yields NaN.
            if (qy >= 0)
            {
                if (qx > 0)
                    return Math.Acos(Math.Abs(pt.X - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pt.Y, 2) + Math.Pow(pt.X - cx, 2))));
                else
                    return Math.Asin(Math.Abs(pt.X - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pt.Y, 2) + Math.Pow(pt.X - cx, 2)))) + 0.5 * Math.PI;
            }
            else
            {
                if (qx > 0)
                    return Math.Asin(Math.Abs(pt.X - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pt.Y, 2) + Math.Pow(pt.X - cx, 2)))) + 1.5 * Math.PI;
                else
                    return Math.Acos(Math.Abs(pt.X - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pt.Y, 2) + Math.Pow(pt.X - cx, 2)))) + Math.PI;
            }
        }
        /// <summary>
        /// Double-coordinate overload with the same branches. It also has no zero-distance guard,
        /// so ptx == cx and pty == cy give asin(NaN) and return NaN.
        /// </summary>
        public static double CalculateAngleOfPointByCenterPoint(double ptx, double pty, double cx, double cy)
        {
            double qy = cy - pty;
            double qx = ptx - cx;
            if (qy >= 0)
            {
                if (qx > 0)
                    return Math.Acos(Math.Abs(ptx - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pty, 2) + Math.Pow(ptx - cx, 2))));
                else
                    return Math.Asin(Math.Abs(ptx - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pty, 2) + Math.Pow(ptx - cx, 2)))) + 0.5 * Math.PI;
            }
            else
            {
                if (qx > 0)
                    return Math.Asin(Math.Abs(ptx - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pty, 2) + Math.Pow(ptx - cx, 2)))) + 1.5 * Math.PI;
                else
                    return Math.Acos(Math.Abs(ptx - cx) / Math.Abs(Math.Sqrt(Math.Pow(cy - pty, 2) + Math.Pow(ptx - cx, 2)))) + Math.PI;
            }
        }
        /// <summary>
        /// Returns the integer point on an ellipse centred at (cx, cy), in direction arc from the
        /// positive X axis. hudu true reads arc as radians and false as degrees.
        /// </summary>
        public static Point CalculatePointOfByArc(int cx, int cy, int la, int lb, double arc,bool hudu=true)
        {
            Point rp = new Point();
            // With a zero half-axis the ellipse collapses, and at some angles the radius formula
            // would divide 0 by 0, so the centre itself is returned.
            if (la == 0 || lb == 0)
                return new Point(cx, cy);
            if (hudu)
            {
                // la·lb / sqrt((sin·la)² + (cos·lb)²) is the ellipse's polar radius at that angle.
                // Example: la=100, lb=50, arc=π/2 gives 5000/100 = 50, so the point is (cx,
                // cy−50). arc=0 gives 5000/50 = 100, so the point is (cx+100, cy). Math.Round with
                // no mode rounds halves to even before the int cast.
                rp.X = (int)(Math.Round(cx + la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc) * la, 2) + Math.Pow(Math.Cos(arc) * lb, 2)) * Math.Cos(arc)));
                // Y is subtracted because screen Y grows downward, so increasing angles move the
                // point up.
                rp.Y = (int)(Math.Round(cy - la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc) * la, 2) + Math.Pow(Math.Cos(arc) * lb, 2)) * Math.Sin(arc)));
            }
            else
            {
                // Degrees are turned into radians inline as arc·π/180; the formula is otherwise
                // the radian branch.
                rp.X = (int)(Math.Round(cx + la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc * Math.PI / 180) * la, 2) + Math.Pow(Math.Cos(arc * Math.PI / 180) * lb, 2)) * Math.Cos(arc * Math.PI / 180)));
                rp.Y = (int)(Math.Round(cy - la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc * Math.PI / 180) * la, 2) + Math.Pow(Math.Cos(arc * Math.PI / 180) * lb, 2)) * Math.Sin(arc * Math.PI / 180)));
            }
            return rp;
        }
        /// <summary>
        /// Unrounded double X of the same ellipse point as CalculatePointOfByArc. With a zero
        /// half-axis it returns cx.
        /// </summary>
        public static double CalculatePointOfByArcX(double cx, double cy, int la, int lb, double arc, bool hudu = true)
        {
            if (la == 0 || lb == 0)
                return cx;
            if (hudu)
            {
                return cx + la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc) * la, 2) + Math.Pow(Math.Cos(arc) * lb, 2)) * Math.Cos(arc);
            }
            else
            {
                return cx + la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc * Math.PI / 180) * la, 2) + Math.Pow(Math.Cos(arc * Math.PI / 180) * lb, 2)) * Math.Cos(arc * Math.PI / 180);
            }
        }
        /// <summary>
        /// Unrounded double Y counterpart, subtracted from cy for screen coordinates. Example:
        /// la=lb=10, arc=90 with hudu false gives cy−10.
        /// </summary>
        public static double CalculatePointOfByArcY(double cx, double cy, int la, int lb, double arc, bool hudu = true)
        {
            if (la == 0 || lb == 0)
                return cy;
            if (hudu)
            {
                return cy - la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc) * la, 2) + Math.Pow(Math.Cos(arc) * lb, 2)) * Math.Sin(arc);
            }
            else
            {
                return cy - la * lb / Math.Sqrt(Math.Pow(Math.Sin(arc * Math.PI / 180) * la, 2) + Math.Pow(Math.Cos(arc * Math.PI / 180) * lb, 2)) * Math.Sin(arc * Math.PI / 180);
            }
        }

        /// <summary>
        /// Returns the bounding rectangle of an elliptical arc, or of its pie slice when ispie is
        /// true. Angles are degrees counterclockwise, and sweepAngle is used as the end angle: its
        /// quadrant and a comparison with startAngle choose the case. cp is read as the centre, la
        /// and lb as half-axes, and pstart and psweep as the arc's end points. Each case bounds the
        /// box by the end points, by cp for a pie, and by the ellipse's extreme edge for each of
        /// 0°, 90°, 180° and 270° the arc passes.
        /// </summary>
        public static Rectangle GetArcRect(int la, int lb, double startAngle,double sweepAngle,bool ispie, Point cp,Point pstart, Point psweep)
        {
            Rectangle rect = new Rectangle();
            // Quadrant index of each angle: 0 for [0,90), 1 for [90,180), and so on. Example: 200
            // gives 2.22, which truncates to 2, and 450 wraps to 90, giving 1. % keeps the sign,
            // so −30 truncates to 0 and −100 to −1.
            int enumstart = (int)((startAngle % 360) / 90);
            int enumsweep = (int)((sweepAngle % 360) / 90);
            // Exactly 360 would wrap to quadrant 0, so it is forced into quadrant 3 and counts as
            // the end of the last quarter.
            if (startAngle == 360)
                enumstart = 3;
            if (sweepAngle == 360)
                enumsweep = 3;
            // An index below 0 on either angle matches no case, so the default all-zero Rectangle
            // is returned.
            switch (enumstart)
            {
                case 0:
                    switch (enumsweep)
                    {
                        case 0:
                            // Both ends are in one quadrant. If start is below end, the arc stays
                            // inside that quadrant and only its end points (plus cp for a pie)
                            // bound it. Otherwise the arc runs nearly all the way round past all
                            // four extremes, so the full ellipse box is used; for example, start
                            // 30 and end 10 give the full box.
                            if(startAngle<sweepAngle)
                            { if (ispie)
                                {
                                    // First-quadrant pie: the centre gives the left and bottom
                                    // edges, psweep (nearer 90°) the top, and pstart the right.
                                    rect.X = cp.X;
                                    rect.Y = psweep.Y;
                                    rect.Width = pstart.X - cp.X;
                                    rect.Height = cp.Y - psweep.Y;
                                }
                                else
                                {
                                    // Without the centre, the box is spanned by the two end points
                                    // alone, with psweep upper-left of pstart.
                                    rect.X = psweep.X;
                                    rect.Y = psweep.Y;
                                    rect.Width = pstart.X - psweep.X;
                                    rect.Height = pstart.Y - psweep.Y;
                                }
                            }
                            else
                            {
                                rect.X = cp.X -la;
                                rect.Y = cp.Y - lb;
                                rect.Width = la*2;
                                rect.Height = lb*2;
                            }
                            break;
                        // The arc crosses 90°, so the top is the ellipse's top, cp.Y − lb, and the
                        // box runs from psweep on the left to pstart on the right.
                        case 1:
                            if (ispie)
                            {
                                rect.X = psweep.X;
                                rect.Y = cp.Y - lb;
                                rect.Width = pstart.X - psweep.X;
                                // A pie reaches down to the centre, which lies lb below the top.
                                rect.Height = lb;
                            }
                            else
                            {
                                rect.X = psweep.X;
                                rect.Y = cp.Y - lb;
                                rect.Width = pstart.X - psweep.X;
                                // Without the centre, the bottom is whichever end point sits
                                // lower.
                                rect.Height = (pstart.Y - rect.Y) > (psweep.Y - rect.Y) ? (pstart.Y - rect.Y) : (psweep.Y - rect.Y);                            }
                            break;
                        // The arc crosses 90° and 180°, fixing the top and left at the ellipse's
                        // edges. pstart bounds the right and psweep the bottom, and cp already
                        // lies inside, so ispie needs no branch.
                        case 2:
                            rect.X = cp.X - la;
                            rect.Y = cp.Y - lb;
                            rect.Width = pstart.X - rect.X;
                            rect.Height = psweep.Y - rect.Y;
                            break;
                        // The arc crosses 90°, 180° and 270°, giving the left, top and bottom
                        // edges. The right edge is whichever end point lies farther right.
                        case 3:
                            rect.X = cp.X - la;
                            rect.Y = cp.Y - lb;
                            rect.Width = (pstart.X - rect.X) > (psweep.X - rect.X) ? (pstart.X - rect.X) : (psweep.X - rect.X);
                            rect.Height = lb*2;
                            break;
                    }
                    break;
                case 1:
                    switch (enumsweep)
                    {
                        // From the second quadrant round through 180°, 270° and 360°: full width
                        // and the ellipse's bottom, with the top at the higher end point.
                        case 0:
                            rect.X = cp.X - la;
                            rect.Y = pstart.Y < psweep.Y ? pstart.Y : psweep.Y;
                            rect.Width = la*2;
                            rect.Height = lb + cp.Y - rect.Y;
                            break;
                        case 1:
                            // Same same-quadrant rule as the first quadrant: an ordered start and
                            // end stay local, otherwise the full box is used.
                            if (startAngle < sweepAngle)
                            {
                                if (ispie)
                                {
                                    // Second-quadrant pie: psweep (nearer 180°) gives the left
                                    // edge, pstart the top, and the centre the right and bottom.
                                    rect.X = psweep.X;
                                    rect.Y = pstart.Y;
                                    rect.Width = cp.X - psweep.X;
                                    rect.Height = cp.Y - pstart.Y;
                                } 
                                else
                                {
                                    rect.X = psweep.X;
                                    rect.Y = pstart.Y;
                                    rect.Width = pstart.X - psweep.X;
                                    rect.Height = psweep.Y - pstart.Y;
                                }
                            }
                            else
                            {
                                rect.X = cp.X - la;
                                rect.Y = cp.Y - lb;
                                rect.Width = la * 2;
                                rect.Height = lb * 2;
                            }
                            break;
                        case 2:
                            // The arc crosses 180°, so the left edge is cp.X − la. A pie stops at
                            // the centre, la to the right, while an arc stops at the farther-right
                            // end point.
                            if (ispie)
                            {
                                rect.X = cp.X - la;
                                rect.Y = pstart.Y;
                                rect.Width = la;
                                rect.Height = psweep.Y - pstart.Y;                                
                            }
                            else
                            {
                                rect.X = cp.X - la;
                                rect.Y = pstart.Y;
                                rect.Width = (pstart.X - rect.X) > (psweep.X - rect.X) ? (pstart.X - rect.X) : (psweep.X - rect.X);
                                rect.Height = psweep.Y - pstart.Y;
                            }
                            break;
                        // The arc crosses 180° and 270°, giving the left and bottom extremes;
                        // pstart sets the top and psweep the right.
                        case 3:
                            rect.X = cp.X - la;
                            rect.Y = pstart.Y;
                            rect.Width = psweep.X - rect.X;
                            rect.Height = cp.Y + lb -rect.Y;
                            break;
                    }
                    break;
                case 2:
                    switch (enumsweep)
                    {
                        // The arc crosses 270° and 0°, so the right and bottom edges are the
                        // ellipse's; pstart gives the left and psweep the top.
                        case 0:
                            rect.X = pstart.X ;
                            rect.Y = psweep.Y;
                            rect.Width = cp.X + la - pstart.X;
                            rect.Height = cp.Y + lb - rect.Y;
                            break;
                        // The arc crosses 270°, 0° and 90°, giving full height and the right edge;
                        // the left is the farther-left end point.
                        case 1:
                            rect.X = (pstart.X) > (psweep.X) ? (psweep.X) : (pstart.X);
                            rect.Y = cp.Y - lb;
                            rect.Width = cp.X + la - rect.X;
                            rect.Height = lb*2;
                            break;
                        case 2:
                            // Same same-quadrant rule, applied to the third quadrant.
                            if (startAngle < sweepAngle)
                            {
                                if (ispie)
                                {
                                    // Third-quadrant pie: pstart (nearer 180°) gives the left, the
                                    // centre the top and right, and psweep the bottom.
                                    rect.X = pstart.X;
                                    rect.Y = cp.Y;
                                    rect.Width = cp.X - pstart.X;
                                    rect.Height = psweep.Y - cp.Y;
                                }
                                else
                                {
                                    rect.X = pstart.X;
                                    rect.Y = pstart.Y;
                                    rect.Width = psweep.X - pstart.X;
                                    rect.Height = psweep.Y - pstart.Y;
                                }
                            }
                            else
                            {
                                rect.X = cp.X - la;
                                rect.Y = cp.Y - lb;
                                rect.Width = la * 2;
                                rect.Height = lb * 2;
                            }
                            break;
                        // The arc crosses 270°, fixing the bottom at cp.Y + lb. A pie's top is the
                        // centre, lb above it, while an arc's top is the higher end point.
                        case 3:
                            if (ispie)
                            {
                                rect.X = pstart.X;
                                rect.Y = cp.Y;
                                rect.Width = psweep.X - pstart.X;
                                rect.Height = lb;
                            }
                            else
                            {
                                rect.X = pstart.X;
                                rect.Y = pstart.Y>psweep.Y?psweep.Y:pstart.Y;
                                rect.Width = psweep.X - pstart.X;
                                rect.Height = cp.Y+lb-rect.Y;
                            }
                            break;
                    }
                    break;
                case 3:
                    switch (enumsweep)
                    {
                        // The arc crosses 0°, fixing the right edge. A pie's left edge is the
                        // centre, la short of it, while an arc's left is the farther-left end
                        // point; psweep gives the top and pstart the bottom.
                        case 0:
                            if (ispie)
                            {
                                rect.X = cp.X;
                                rect.Y = psweep.Y;
                                rect.Width = la;
                                rect.Height = pstart.Y-psweep.Y;
                            }
                            else
                            {
                                rect.X = pstart.X>psweep.X?psweep.X:pstart.X;
                                rect.Y = psweep.Y;
                                rect.Width = cp.X + la - rect.X;
                                rect.Height = pstart.Y-psweep.Y;
                            }
                            break;
                        // The arc crosses 0° and 90°, giving the right and top extremes; psweep
                        // gives the left and pstart the bottom.
                        case 1:
                            rect.X = psweep.X;
                            rect.Y = cp.Y-lb;
                            rect.Width = cp.X + la - psweep.X;
                            rect.Height = pstart.Y - rect.Y;
                            break;
                        // The arc crosses 0°, 90° and 180°, giving full width and the top. The
                        // height is lb plus the lower end point's drop below the centre.
                        case 2:
                            rect.X = cp.X-la;
                            rect.Y = cp.Y-lb;
                            rect.Width = la*2;
                            rect.Height = lb + ((pstart.Y-cp.Y) > (psweep.Y-cp.Y) ? (pstart.Y-cp.Y) : (psweep.Y-cp.Y));
                            break;
                        case 3:
                            // Same same-quadrant rule, applied to the fourth quadrant.
                            if (startAngle < sweepAngle)
                            {
                                if (ispie)
                                {
                                    // Fourth-quadrant pie: the centre is the top-left corner,
                                    // psweep gives the right and pstart the bottom.
                                    rect.X = cp.X;
                                    rect.Y = cp.Y;
                                    rect.Width = psweep.X - cp.X;
                                    rect.Height = pstart.Y-cp.Y;
                                }
                                else
                                {
                                    rect.X = pstart.X;
                                    rect.Y = psweep.Y;
                                    rect.Width = psweep.X - pstart.X;
                                    rect.Height = pstart.Y - psweep.Y;
                                }
                            }
                            else
                            {
                                rect.X = cp.X - la;
                                rect.Y = cp.Y - lb;
                                rect.Width = la * 2;
                                rect.Height = lb * 2;
                            }
                            break;
                    }
                    break;
            }
            return rect;
        }
    }
}
