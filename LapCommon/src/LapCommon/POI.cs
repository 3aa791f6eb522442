/*
 * Parses one course point from a comma-separated line of name, longitude and latitude in degrees,
 * throwing FormatException unless there are exactly three fields.
 */
using System;

namespace LapCommon
{
    /// <summary>
    /// コースのポイント　csvの1行 "name,lon,lat" (deg)
    /// </summary>
    public class POI
    {
        public string name { get; private set; }
        public double[] cp { get; private set; }

        public POI(string line)
        {
            var tokens = line.Split(',');
            if (tokens.Length != 3)
                throw new FormatException("POI line error: " + line);
            name = tokens[0];
            // cp holds longitude first, then latitude.
            cp = new double[] { double.Parse(tokens[1]), double.Parse(tokens[2]) };
        }
    }
}
