/*
 * Gathers GPS points as double arrays and writes each point's first four values to a BinaryWriter,
 * after which the list is emptied.
 */
using System.Collections.Generic;
using System.IO;

namespace RenvaTec.Data.Binary
{
    public class AutoStatusElements
    {
        public GpsComposit m_gpsComposit = new GpsComposit();
    }

    /// <summary>
    /// GPSの軌跡 1点 = { unixtime ms, lon deg, lat deg, speed km/h }
    /// </summary>
    public class GpsComposit
    {
        List<double[]> m_fixes = new List<double[]>();

        public void parseDoubleAry(double[] ary)
        {
            m_fixes.Add(ary);
        }

        /// <summary>
        /// 保持している点を順にdoubleで書き出し、書き出した点は手放す
        /// </summary>
        public void ToDp3Binary(BinaryWriter bw)
        {
            foreach (var fix in m_fixes)
            {
                // An array shorter than four throws IndexOutOfRangeException partway, leaving
                // earlier points written and the list not cleared.
                for (int i = 0; i < 4; i++)
                    bw.Write(fix[i]);
            }
            m_fixes.Clear();
        }
    }
}
