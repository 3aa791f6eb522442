/*
 * Computes a compass heading in degrees between two points on an east/north metre grid.
 */
using System;

namespace RenvaTec.Data.Binary
{
    public class IBinary
    {
        /// <summary>
        /// (x1,y1)から(x2,y2)への移動の方位角 (x:東, y:北 [m])
        /// 北が0、東が90、範囲は-180より大きく180以下
        /// </summary>
        public static float getHeadingDeg(float x1, float y1, float x2, float y2)
        {
            // Atan2 takes east first, so a step of (0,1) gives 0 and (1,0) gives 90.
            return (float)(Math.Atan2(x2 - x1, y2 - y1) * 180 / Math.PI);
        }
    }
}
