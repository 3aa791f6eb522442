/*
 * Provides one lazily created shared instance that holds a single AutoStatusElements object and a
 * spec flag, plus static helpers for geographic math. Degree coordinates are multiplied by
 * 128·3600 into "128" units, and getLineLength128 measures a distance from them.
 * convLatLonDegToMeter and convMeterToLatLonDeg convert between degrees and local x/y offsets from
 * a base point, the second inverting the scaling used by the first. getDeltaDegree gives the
 * unsigned angular gap between two headings.
 */
using System;

using RenvaTec.Data.Binary;

namespace LapCommon
{
    public class FLSingleton
    {
        static FLSingleton m_instance = null;
        AutoStatusElements m_asElement = null;
        private bool bIsSpecS = false;
        public static FLSingleton getInstance()
        {
            if (m_instance == null)
            {
                m_instance = new FLSingleton();
            }
            return m_instance;
        }
        FLSingleton()
        {
            m_asElement = new AutoStatusElements();
        }

        public AutoStatusElements getAutoStatusElements()
        {
            return m_asElement;
        }

        public void setSpecS()
        {
            bIsSpecS = true;
        }
        public bool isSpecS()
        {
            return bIsSpecS;
        }
        public static double getLineLengthDeg(double[] xy1, double[] xy2)
        {
            return getLineLength128(xy1[0] * 128 * 3600, xy1[1] * 128 * 3600, xy2[0] * 128 * 3600, xy2[1] * 128 * 3600);

        }
        public static double getLineLengthDeg(double x1, double y1, double x2, double y2)
        {
            return getLineLength128(x1 * 128 * 3600, y1 * 128 * 3600, x2 * 128 * 3600, y2 * 128 * 3600);
        }
        public static double getLineLength128(double x1, double y1, double x2, double y2)
        {

            // The mean latitude, converted back to degrees, gives the cosine that shrinks
            // east-west spans. The x difference is then scaled by 30.92/128 and that cosine, the y
            // difference by 31/128, and the hypotenuse of the two is returned.
            double lat = (y2 + y1) / 2;
            lat /= 128 * 3600;
            double deltaX = (x2 - x1) * 30.92 / 128 * Math.Cos(lat * Math.PI / 180);
            double deltaY = (y2 - y1) * 31 / 128;

            return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
        }
        public static float[] convLatLonDegToMeter(double lonxDeg, double latyDeg, double baseLonxDeg, double baseLatydeg)
        {
            // dx is measured along the point's own latitude and dy along its own longitude. Both
            // lengths come back unsigned, so the comparisons below make them negative when the
            // point lies west or south of the base.
            double dx = getLineLengthDeg(lonxDeg, latyDeg, baseLonxDeg, latyDeg);
            double dy = getLineLengthDeg(lonxDeg, latyDeg, lonxDeg, baseLatydeg);
            if (lonxDeg < baseLonxDeg) dx *= -1;
            if (latyDeg < baseLatydeg) dy *= -1;
            return new float[] { (float)dx, (float)dy };
        }
        public static double[] convMeterToLatLonDeg(double dxdm, double dydm, double baseLonxDeg, double baseLatyDeg)
        {
            double lon = 0d;
            double lat = 0d;

            double baselon = baseLonxDeg * 128 * 3600;
            double baselat = baseLatyDeg * 128 * 3600;

            // ccos becomes 1/cos(base latitude). A cosine of exactly 0 is replaced by 1e-28 so the
            // reciprocal stays finite.
            double ccos = Math.Cos(Math.PI / 180 / (128 * 3600) * baselat);
            if (ccos == 0) ccos = 1.0 / (1e+28);
            ccos = 1.0 / ccos;

            // This reduces algebraically to baselon + dxdm·4947200/(1195058·cos), which is close
            // to dxdm·128/(30.92·cos). That inverts the x scaling in getLineLength128.
            lon = 1.0 / 1195058 * ((247.36 * 20000 * dxdm) * Math.Cos(Math.PI / 180 / (128 * 3600) * baselat) + 1195058 * baselon * Math.Pow(Math.Cos(Math.PI / 180 / (128 * 3600) * baselat), 2)) * Math.Pow(ccos, 2);
            // The baselat terms cancel, leaving calc5 = 62980096·dydm², whose root is 7936·|dydm|.
            // Taking lat1 for negative dydm and lat2 otherwise yields baselat + dydm·128/31, the
            // inverse of the y scaling. The clamp keeps Math.Sqrt away from a slightly negative
            // rounding result.
            double calc5 = (1922 * 1922) * Math.Pow(baselat, 2.0) - 3844 * ((-16 * 1024) * Math.Pow(dydm, 2.0) + 961 * Math.Pow(baselat, 2));
            if (calc5 < 0) calc5 = 0;

            double lat1 = 1.0 / 1922 * (1922 * baselat - 1 * Math.Sqrt(calc5));
            double lat2 = 1.0 / 1922 * (1922 * baselat + 1 * Math.Sqrt(calc5));
            if (dydm < 0)
            {
                lat = lat1;
            }
            else
            {
                lat = lat2;
            }

            lon = lon / 128 / 3600;
            lat = lat / 128 / 3600;

            return new double[] { lon, lat };
        }
        public static float getDeltaDegree(float deg1, float deg2)
        {
            double deltaDeg = deg1 - deg2;
            // This wraps the difference into [0,360): 10 and 350 give -340, floor(-340/360) = -1,
            // so the result is 20. Values above 180 then fold the short way round, so 350 and 10
            // also give 20.
            deltaDeg = deltaDeg - Math.Floor(deltaDeg / 360) * 360;

            if (deltaDeg > 180) deltaDeg -= 360;
            return (float)Math.Abs(deltaDeg);
        }
    }
}
