/*
 * Holds a horizontal and vertical offset between a reference point and a related point, and shifts
 * later positions by it so the related point can follow the reference. SaveOffset records the
 * offset, ScaleOffset and AddOffset adjust it, and the GetTranslatedPos methods apply it; every
 * member shares the same two values.
 */
using System;
using System.Drawing;
namespace DotNet.Utilities

{
   [Serializable]
   public class RelatedPointHelper
   {
       private double offSetX = 0;
       public double OffSetX
       {
           get { return offSetX; }
           set { offSetX = value; }
       }
       private double offSetY = 0;
       public double OffSetY
       {
           get { return offSetY; }
           set { offSetY = value; }
       }
       /// <summary>
       /// Each component is overwritten only when the difference is zero or positive; a negative
       /// difference keeps the earlier value, which starts at 0. Example: proto (10,10) and related
       /// (15,5) set OffSetX to 5 and leave OffSetY unchanged.
       /// </summary>
       public void SaveOffset(Point protoPoint, Point relatedpoint)
       {
           OffSetX = (relatedpoint.X - protoPoint.X) >= 0 ? (relatedpoint.X - protoPoint.X) : OffSetX;
           OffSetY = (relatedpoint.Y - protoPoint.Y) >= 0 ? (relatedpoint.Y - protoPoint.Y) : OffSetY;
       }
       public void SaveOffset(double protoPointx, double protoPointy, double relatedpointx, double relatedpointy)
       {
           OffSetX = (relatedpointx - protoPointx) >= 0 ? (relatedpointx - protoPointx) : OffSetX;
           OffSetY = (relatedpointy - protoPointy) >= 0 ? (relatedpointy - protoPointy) : OffSetY;
       }
       public Point GetTranslatedPos(Point newPos)
       {
           // The offsets are doubles, so each sum is rounded before the int cast.
           return new Point((int)Math.Round(newPos.X + OffSetX), (int)Math.Round(newPos.Y + OffSetY));
       }
       public double GetTranslatedPosX(double newPosx)
       {
           return newPosx+OffSetX;
       }
       public double GetTranslatedPosY(double newPosy)
       {
           return newPosy + OffSetY;
       }
       public void ScaleOffset(double sX, double sY)
       {
           OffSetX *= sX;
           OffSetY *= sY;
       }
       public void AddOffset(int x, int y)
       {
           OffSetX += x;
           OffSetY += y;
       }
   }
}
