/*
 * Holds points of interest parsed one per non-empty line and returns those within a distance limit
 * of a position, nearest first. The constructor fills pois, and getPoiList filters and sorts them
 * using FLSingleton.getLineLengthDeg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LapCommon;

namespace RenvaTec.AppVm
{
    public class CourseMgr
    {
        #region field and getter setter

        public List<POI> pois { get; private set; } = new List<POI>(); 

        #endregion

        #region constructor and initializer

        /// <summary>
        /// Each non-empty line becomes one POI; if none do, including for an empty list, a
        /// FormatException is thrown.
        /// </summary>
        public CourseMgr(List<String> lines)
        {
            var cnt = 0;
            foreach (var line in lines)
            {
                if (line.Length == 0)
                {
                    continue;   //empty string in csv files
                }
                pois.Add(new POI(line));
                cnt++;
            }
            if(cnt == 0)
            {
                throw new FormatException("CourseMgr lines zero.");
            }
        }

        #endregion

        #region main method

        public List<POI> getPoiList(double lonxDeg, double latyDeg, float limitMetric)
        {
            var neoPois = new List<POI>();

            foreach (var poi in pois)
            {
                var dist = LapCommon.FLSingleton.getLineLengthDeg(lonxDeg, latyDeg, poi.cp[0], poi.cp[1]);
                // Names containing this substring get their distance scaled by 1.1, so 95 becomes
                // 104.5 and fails a limit of 100.
                if (poi.name.Contains("okegawa")) {
                    dist *= 1.1;
                }
                
                if (dist > limitMetric) { continue; }
                neoPois.Add(poi);
            }
            var neoPoisDistance = new List<POI>();
            // Ordering recomputes the distance without the 1.1 scaling, so it can differ from the
            // filter's distance.
            foreach (var nn in from s in neoPois orderby LapCommon.FLSingleton.getLineLengthDeg(s.cp[0], s.cp[1], lonxDeg, latyDeg) select s) {
                    neoPoisDistance.Add(nn);
            }

            return neoPoisDistance;
        }

        #endregion

        #region supporting class and validator, user defined operator

        #endregion
    }
}
