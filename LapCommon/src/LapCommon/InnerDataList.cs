/*
 * Holds a telemetry table: column names in legends and rows of floats in data. A table is built
 * either by setLegends then appendData, or from a binary stream. That stream has a two-byte header
 * length, then ASCII key=value and legend lines ending in a blank line, then float32 rows;
 * parseBinaryBody may be fed it in successive chunks. Distance and heading columns are derived
 * while parsing, and calcLonxAcc and calcRadiusAndLatyAcc fill the acceleration and radius
 * columns. Lookups by elapsed time or distance go through searchNearestIndexDigit, whose cursor
 * lives in a Scope or SeekHelper. ToBinary writes the same format back without the derived
 * columns.
 */
using RenvaTec.AppVm;
using RenvaTec.Data;
using RenvaTec.Data.Binary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SearchMode = RenvaTec.AppVm.AnalyzeVm.SearchMode;

namespace LapCommon
{
    public class InnerDataList
    {
        public bool isLive;

        /// <summary>
        /// Origin longitude and latitude in 128 units, that is degrees·128·3600. ToDp3Bin divides
        /// them back into degrees.
        /// </summary>
        public double orgLonx128 {get; set;}
        public double orgLaty128 { get; set; }
        /// <summary>
        /// Added to a row's progtime to give absolute unix time, both in the range filter of
        /// parseBinaryBody and in ToDp3Bin.
        /// </summary>
        public double orgUnixtimeMs { get; set; }
        public List<string> legends { get; private set; } = new List<string>();
        public List<float[]> data { get; private set; } = new List<float[]>();
        public SearchMode mode {get;private set;}

        //イベント開始からの経過時間ms、走行距離をキーとして指定し、値を引くための検知的補助データ
        public List<Scope> scopeList { get; set; } = new List<Scope>();
        public string mac { get; set; } = "";
        private Scope defaultScope;

        /// <summary>
        /// Column that searches run on, set by setSearchMode. It stays -1 until a mode is chosen.
        /// </summary>
        private int searchIndexKey = -1;
        /// <summary>
        /// progtime of the first row. In TIME mode with isProgressiveTime, it is added to the
        /// caller's value so callers can pass time counted from the first row.
        /// </summary>
        private float unixtimeMsOrigin = -1;

        /// <summary>
        /// Column indices written by ToBinary and getRowBytes, in legend order.
        /// </summary>
        private List<int> saveIdx = new List<int>();
        /// <summary>
        /// Columns left out when saving. All except "Azimuth(GPS)[deg]" are recreated from
        /// appendLegends when a file is parsed.
        /// </summary>
        private List<string> noSaveLegends = new List<string>()
        { "Distance[m]", "Heading[deg]", "Azimuth(GPS)[deg]", "lon-x acc[G]", "lat-y acc[G]", "Radius[m]", "Runtime[ms]" };

        //用途別データ
        private List<string> appendLegends = new List<string>()
        { "Distance[m]", "Heading[deg]", "lon-x acc[G]", "lat-y acc[G]", "Radius[m]", "Runtime[ms]" };

        /// <summary>
        /// Bytes at the end of the last chunk that did not make up a whole row. They are placed
        /// before the next chunk's bytes.
        /// </summary>
        private byte[] boudaryBin = new byte[0];

        /// <summary>
        /// For example, 10 header legends give rowSize 16, rowInnerSize 10 and rowBinSize 40 bytes
        /// (4 per float).
        /// </summary>
        int rowSize;
        int rowInnerSize;
        int rowBinSize;

        int idxProgTimeMs ;
        int idxDxBin;
        int idxDyBin;
        int idxDistBin;
        int idxHeadBin;
        int idxGXBin;
        int idxRBin;
        int idxGYBin;

        /// <summary>
        /// The header length prefix is read and skipped only on the first body parse; later chunks
        /// hold rows only.
        /// </summary>
        private bool is1stParseDone;

        /// <summary>
        /// Running distance kept across chunks, so Distance keeps growing over successive
        /// parseBinaryBody calls.
        /// </summary>
        double sumDist = 0;
        /// <summary>
        /// Weight given to the previous value in the smoothing steps. With 0.2 on the new value,
        /// the new sample counts for one third.
        /// </summary>
        double filter = 0.4;

        /// <summary>
        /// Time offset in ms before and after a row, used to pick the three points for the turning
        /// radius.
        /// </summary>
        int calcRofsMs = 400;


        public InnerDataList()
        {
            defaultScope = new Scope(this);
        }
        public InnerDataList(byte[] bin, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
        {
            defaultScope = new Scope(this);
            parseBin(bin, fromUnixtimeMs, durationMs);
        }
        /// <summary>
        /// A mode other than TIME or DISTANCE leaves the key unchanged. Every scope is rewound
        /// because its cached cursor belongs to the previous key.
        /// </summary>
        public void setSearchMode(SearchMode mode)
        {
            this.mode = mode;
            if (mode == SearchMode.TIME)
                searchIndexKey = getIndex("progtime[ms]");
            if (mode == SearchMode.DISTANCE)
                searchIndexKey = getIndex("Distance[m]");

            if (defaultScope != null)
            {
                defaultScope.rewind();
                foreach (var s in scopeList)
                { s.rewind(); }
            }
        }
        /// <summary>
        /// Returns the row whose key value is nearest to the target, scanning forward or backward
        /// from the helper's previous index rather than from the start. This stays cheap for steady
        /// playback. At least two rows are needed, since preIdx+1 is always read.
        /// </summary>
        public int searchNearestIndexDigit(double absTimeMsOrDistanceMetric, SeekHelper seekHelper = null, bool isProgressiveTime = true)
        {
            if (seekHelper == null)
                seekHelper = defaultScope;

            if (isProgressiveTime && mode == SearchMode.TIME)
                absTimeMsOrDistanceMetric += unixtimeMsOrigin;
            // This is a cache hit for the same value. A cached index of 0 is never reused and is
            // recomputed instead.
            if (absTimeMsOrDistanceMetric == seekHelper.preSerchIndexDigitValue && seekHelper.preSerchIndexDigitIndex != 0)
            {
                return seekHelper.preSerchIndexDigitIndex;
            }
            if (absTimeMsOrDistanceMetric < 0)
                return 0;


            int rowTotal = data.Count;
            int preIdx = seekHelper.preSerchIndexDigitIndex;

            // Forward scan: keep the last row whose key is not above the target. preIdx is clamped
            // to Count-2 so that preIdx+1 exists.
            if (absTimeMsOrDistanceMetric >= seekHelper.preSerchIndexDigitValue)
            {
                if (preIdx >= data.Count - 1)
                    preIdx = data.Count - 2;
                for (int i = preIdx; i < rowTotal - 1; i++)
                {
                    if (data[i][searchIndexKey] > absTimeMsOrDistanceMetric)
                        break;
                    else
                        preIdx = i;
                }
            }
            else
            {
                // Backward scan: stop at the first row, going down, whose key is not above the
                // target.
                for (int i = preIdx; i >= 0; i--)
                {
                    preIdx = i;
                    if (data[i][searchIndexKey] <= absTimeMsOrDistanceMetric)
                        break;
                }
                if (preIdx >= data.Count - 1)
                    preIdx = data.Count - 2;
            }
            int idx = 0;    //検索データ行番号
            double diffFormer = absTimeMsOrDistanceMetric - data[preIdx][searchIndexKey];//引いた時間間隔
            double diffLatter = data[preIdx + 1][searchIndexKey] - absTimeMsOrDistanceMetric;//引いた時間間隔

            // For keys 0, 100 and 200 with target 130, preIdx is 1: diffFormer is 30 and
            // diffLatter is 70, so the result is 1. A tie picks the later row.
            if (diffFormer < diffLatter)
                idx = preIdx;
            else
                idx = preIdx + 1;

            seekHelper.preSerchIndexDigitValue = absTimeMsOrDistanceMetric;
            seekHelper.preSerchIndexDigitIndex = idx;
            return idx;
        }
        public float getMaxProgTime()
        {
            return getMaxProtimeOrDistance("progtime[ms]");
        }
        public float getMaxDistance()
        {
            return getMaxProtimeOrDistance("Distance[m]");
        }
        /// <summary>
        /// Linear interpolation of column keyIndex at a time or distance, built on
        /// searchNearestIndexDigit. It shares that method's cursor and origin handling.
        /// </summary>
        public float getInterMidiValue(float timeMsOrDistanceMetric,
            int keyIndex,
            SeekHelper seekHelper = null,
            bool isProgressiveTime = true,
            bool isHeading = false)
        {

            int preIdx;
            preIdx = searchNearestIndexDigit(timeMsOrDistanceMetric, seekHelper, isProgressiveTime);

            var idx = preIdx + 1;

            float t1 = data[preIdx][searchIndexKey];
            float unixtimeMsOrigin = 0f;
            if (isProgressiveTime && this.mode == SearchMode.TIME)
                unixtimeMsOrigin = this.unixtimeMsOrigin;

            // The nearest row may lie at or after the target, so one row is stepped back to make
            // preIdx and idx bracket it. The row values have the origin removed here, because the
            // target is relative.
            if (t1- unixtimeMsOrigin >= timeMsOrDistanceMetric)//出力データが検索気配より下になったので、データを1行さかのぼる
            {
                preIdx--;
                idx = preIdx + 1;
            }

            // The target is before the first row or past the last, so the edge value is returned
            // without extrapolation.
            if (idx == 0)
            {
                return data[0][keyIndex];
            }
            if (idx == data.Count)
            {
                return data[preIdx][keyIndex];
            }

            float preVal = data[preIdx][searchIndexKey]- unixtimeMsOrigin;
            float idxVal = data[idx][searchIndexKey]- unixtimeMsOrigin;
            float val1 = data[preIdx][keyIndex];
            float val2 = data[idx][keyIndex];
            //方位角で180と-180をまたぐ逆転現象を補正しながら、値を返す
            if (isHeading && Math.Abs(val2 - val1) >= 180)
            {
                if (val2 < 0)
                {
                    val2 += 360;
                }
                else
                {
                    val1 += 360;
                }
                float result = val1 + (val2 - val1) * ((timeMsOrDistanceMetric - preVal) / (idxVal - preVal));
                if (result > 180)
                    return result - 360;
                else if (result < -180)
                {
                    return result + 360;
                }
                else return result;
            }

            return val1 + (val2 - val1) * ((timeMsOrDistanceMetric - preVal) / (idxVal - preVal));
        }
        /// <summary>
        /// Legends are appended, not replaced, so this must run once before appendData, whose
        /// length check reads legends.Count. It also rebuilds saveIdx and switches the search to
        /// time.
        /// </summary>
        public void setLegends(string csv)
        {
            foreach (var s in csv.TrimEnd().Split(','))
                legends.Add(s);

            //バイナリ化する際はいくつかのレジェンドは無い方がよい
            saveIdx.Clear();
            for (int i = 0; i < legends.Count; i++)
            {
                string legend = legends[i];
                if (noSaveLegends.Contains(legend)) continue;
                saveIdx.Add(i);
            }

            setSearchMode(SearchMode.TIME);
        }
        public int getIndex(string legend)
        {
            return legends.IndexOf(legend);
        }
        public void appendData(float[] vals)
        {
            // Rows shorter than the legend list are accepted; only longer ones are rejected.
            if (vals == null || vals.Length > legends.Count)
                throw new FormatException("Data row size exseed error");
            data.Add(vals);

            if (data.Count == 1)
            {
                // When there is no progtime column, getIndex returns -1 and indexing throws. The
                // exception is swallowed and the origin stays unchanged.
                try
                {
                    unixtimeMsOrigin = vals[getIndex("progtime[ms]")];
                }
                catch (Exception) { }
            }
        }

        public void updateData(int row, int index, float value)
        {
            // The column bound is checked against legends.Count, not against the row's own length.
            if (row < 0 || index < 0 || row >= data.Count || index >= legends.Count)
                throw new IndexOutOfRangeException();
            data[row][index] = value;
        }
        public string ToCSV()
        {
            string ret = join(legends.ToArray()) + "\r\n";
            foreach (var r in data) ret += join(r) + "\r\n";

            return ret;
        }
        /// <summary>
        /// Writes the same header as ToBinary but keeps every column, including the derived ones.
        /// </summary>
        public byte[] ToBinary1()
        {
            using (var memory = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(memory))
            {
                bw.Write((ushort)0);
                bw.Write(Encoding.ASCII.GetBytes("orgUnixtimeMs=" + this.orgUnixtimeMs.ToString("F0") + "\r\n"));
                bw.Write(Encoding.ASCII.GetBytes("orgLonx128=" + this.orgLonx128.ToString("F0") + "\r\n"));
                bw.Write(Encoding.ASCII.GetBytes("orgLaty128=" + this.orgLaty128.ToString("F0") + "\r\n"));
                bw.Write(Encoding.ASCII.GetBytes("mac=" + this.mac + "\r\n"));
                foreach (var legend in this.legends)
                {
                    bw.Write(Encoding.ASCII.GetBytes(legend + "\r\n"));
                }
                bw.Write(Encoding.ASCII.GetBytes("\r\n"));

                //ヘッダ部は基本非圧縮
                long pos = memory.Position;
                memory.Seek(0, SeekOrigin.Begin);
                bw.Write((UInt16)pos);
                memory.Seek(pos, SeekOrigin.Begin);
                foreach (var row in data)
                {
                    foreach (var d in row)
                    {
                        bw.Write(d);
                    }
                }

                return memory.ToArray();
            }
        }
        /// <summary>
        /// Converts each row's x/y offsets back to degrees around the origin. It passes absolute
        /// time, longitude, latitude and speed into the AutoStatusElements object held by
        /// FLSingleton, which every InnerDataList shares, and then writes that object's binary
        /// form.
        /// </summary>
        public byte[] ToDp3Bin()
        {
            using (var memory = new MemoryStream())//Package
            using (BinaryWriter bw = new BinaryWriter(memory))
            {
                int idxP = this.getIndex("progtime[ms]");
                int idxY = this.getIndex("yMetric[m]");
                int idxX = this.getIndex("xMetric[m]");
                int idxS = this.getIndex("Speed(GPS)[km/h]");

                double baseLonx = this.orgLonx128 / 128.0 / 3600.0;
                double baseLaty = this.orgLaty128 / 128.0 / 3600.0;

                var autoStatusElements = FLSingleton.getInstance().getAutoStatusElements();
                for (var i = 0; i < data.Count; i++)
                {
                    var row = data[i];
                    var lonlat = FLSingleton.convMeterToLatLonDeg(row[idxX], row[idxY], baseLonx, baseLaty);
                    var destRow = new double[] { this.orgUnixtimeMs+row[idxP] , lonlat[0],lonlat[1], row[idxS]};

                    autoStatusElements.m_gpsComposit.parseDoubleAry(destRow);
                }
                autoStatusElements.m_gpsComposit.ToDp3Binary(bw);
                bw.Flush();

                return memory.ToArray();
            }
        }
        public byte[] ToBinary()
        {
            using (var memory = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(memory))
            {
                // saveIdx is filled here only when setLegends has not already filled it. That way
                // the column list and the row layout below come from the same choice.
                bool is1st = (saveIdx.Count == 0);
                bw.Write((ushort)0);
                bw.Write(Encoding.ASCII.GetBytes("orgUnixtimeMs=" + this.orgUnixtimeMs.ToString("F0") + "\r\n"));
                bw.Write(Encoding.ASCII.GetBytes("orgLonx128=" + this.orgLonx128.ToString("F0") + "\r\n"));
                bw.Write(Encoding.ASCII.GetBytes("orgLaty128=" + this.orgLaty128.ToString("F0") + "\r\n"));
                bw.Write(Encoding.ASCII.GetBytes("mac=" + this.mac + "\r\n"));
                for (int i = 0; i < legends.Count; i++)
                {
                    string legend = legends[i];
                    if (noSaveLegends.Contains(legend)) continue;
                    if (is1st)
                        saveIdx.Add(this.getIndex(legend));
                    bw.Write(Encoding.ASCII.GetBytes(legend + "\r\n"));
                }
                bw.Write(Encoding.ASCII.GetBytes("\r\n"));

                long pos = memory.Position;
                memory.Seek(0, SeekOrigin.Begin);
                bw.Write((UInt16)pos);
                memory.Seek(pos, SeekOrigin.Begin);

                foreach (var row in data)
                {
                    foreach (var id in saveIdx)
                    {
                        bw.Write(row[id]);
                    }
                }
                return memory.ToArray();
            }
        }
        /// <summary>
        /// Same per-row layout as the body written by ToBinary: the saveIdx columns as float32.
        /// </summary>
        public byte[] getRowBytes(float[] row)
        {
            using (var memory = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(memory))
            {
                foreach (int i in saveIdx)
                {
                    bw.Write(row[i]);
                }
                return memory.ToArray();
            }
        }
        private void parseBin(byte[] bin, double fromUnixtimeMs = 0, double durationMs = double.MaxValue)
        {
            // The duration is relative to the start, and double.MaxValue means no end. For
            // example, from 1000 with duration 500 keeps rows up to 1500.
            double toUnixtimeMs = durationMs;
            if (toUnixtimeMs != double.MaxValue)
                toUnixtimeMs += fromUnixtimeMs;

            this.legends = new List<string>();

            // The header must come first. It fills legends, which fixes the column sizes and the
            // indices that parseBinaryBody relies on.
            parseBinTextHeader(bin);
            foreach (string s in appendLegends)
                legends.Add(s);

            this.rowSize = legends.Count;
            rowInnerSize = rowSize - appendLegends.Count;
            rowBinSize = 4 * rowInnerSize;

            //用途別データ
            idxProgTimeMs = getIndex("progtime[ms]");
            idxDxBin = getIndex("xMetric[m]");
            idxDyBin = getIndex("yMetric[m]");
            idxDistBin = getIndex("Distance[m]");
            idxHeadBin = getIndex("Heading[deg]");
            idxGXBin = getIndex("lon-x acc[G]");
            idxGYBin = getIndex("lat-y acc[G]");
            idxRBin = getIndex("Radius[m]");

            this.data = new List<float[]>(rowSize);
            parseBinaryBody(bin, fromUnixtimeMs, toUnixtimeMs);
            setSearchMode(SearchMode.TIME);
        }
        /// <summary>
        /// BINからデータを読む
        /// </summary>
        /// <param name="bin"></param>
        /// <param name="fromUnixtimeMs"></param>
        /// <param name="toUnixtimeMs"></param>
        public void parseBinaryBody(byte[] bin, double fromUnixtimeMs, double toUnixtimeMs)
        {
            // Rows may arrive in chunks. Leftover bytes from the last call are joined in front of
            // this one, and any incomplete tail is saved again.
            int dataRowCount = data.Count;//元のデータ数
            var combine = new List<byte>(bin.Length + this.boudaryBin.Length);
            for (int i = 0; i < this.boudaryBin.Length; i++)
                combine.Add(this.boudaryBin[i]);
            for (int i = 0; i < bin.Length; i++)
                combine.Add(bin[i]);
            using (var stream = new MemoryStream(combine.ToArray()))
            using (var br = new BinaryReader(stream))
            {
                //バイナリヘッダの連続部分はスキップする
                if (!this.is1stParseDone)
                {
                    this.is1stParseDone = true;
                    UInt16 headerSkip = br.ReadUInt16();
                    stream.Seek(headerSkip, SeekOrigin.Begin);
                }

                while (true)
                {//rowBinSizeのデータが残っているか
                    // There are not enough bytes for a full row, so the rest is kept for the next
                    // chunk.
                    if (stream.Position + rowBinSize > stream.Length)
                    {
                        boudaryBin = br.ReadBytes((int)(stream.Length - stream.Position));
                        break;
                    }
                    var row = new float[rowSize];
                    for (int i = 0; i < rowInnerSize; i++)
                        row[i] = br.ReadSingle();

                    // Rows before the window are skipped. The first row after it ends the loop.
                    double bridx = this.orgUnixtimeMs + row[idxProgTimeMs];

                    if (bridx < fromUnixtimeMs)
                        continue;   //先送り
                    if (bridx > toUnixtimeMs)
                        break;      //区切り終了

                    data.Add(row);
                }
            }
            if (data.Count == 0)
                return;
            // When rows already existed, the loop starts at the last old row, so the first new row
            // gets its distance and heading from it. On the first chunk, row 0 gets distance 0 and
            // sets the time origin.
            if (dataRowCount > 0) dataRowCount--;
            else
            {
                data[0][idxDistBin] = 0;
                unixtimeMsOrigin = data[0][idxProgTimeMs];
            }
            for (int i = dataRowCount + 1; i < data.Count; i++)
            {
                var row = data[i];
                var rowPrev = data[i - 1];
                // Distance is the running straight-line sum between consecutive x/y points.
                // Heading comes from the same step, so row 0's heading stays 0.
                sumDist += Math.Sqrt(Math.Pow(row[idxDxBin] - rowPrev[idxDxBin], 2) +
                            Math.Pow(row[idxDyBin] - rowPrev[idxDyBin], 2));
                row[idxDistBin] = (float)sumDist;

                row[idxHeadBin] = IBinary.getHeadingDeg(rowPrev[idxDxBin], rowPrev[idxDyBin],
                    row[idxDxBin], row[idxDyBin]);
            }
        }
        /// <summary>
        /// Longitudinal G comes from the change in GPS speed. With no speed column nothing is done,
        /// and the time and acceleration columns are assumed to exist.
        /// </summary>
        public void calcLonxAcc()
        {
            int idxSpeed = getIndex("Speed(GPS)[km/h]");
            int idxTime = getIndex("progtime[ms]");
            idxGXBin = getIndex("lon-x acc[G]");

            int rowCoutn = data.Count;
            if (rowCoutn == 0) return;

            if (idxSpeed >= 0)
            {
                data[0][idxGXBin] = 0;
                for (int i = 1; i < rowCoutn; i++)
                {
                    float[] row = data[i];
                    float[] prevRow = data[i - 1];
                    float dSpeed = row[idxSpeed] - prevRow[idxSpeed];
                    double dt = (row[idxTime] - prevRow[idxTime]) / 1000.0;
                    // km/h becomes m/s, then m/s² and G. For example, 36 to 39.6 km/h over 0.5 s
                    // gives 2 m/s², about 0.204 G, which smoothing from a previous 0 cuts to about
                    // 0.068.
                    double acc = dSpeed / 3.6 / dt;
                    acc /= 9.8;

                    //フィルタ処理
                    acc = (0.2 * acc + filter * prevRow[idxGXBin]) / (filter + 0.2);

                    row[idxGXBin] =(float)acc;
                }
            }
        }

        /// <summary>
        /// Fills turning radius and lateral G for rows 2 to Count-3. Rows outside that range keep
        /// their existing values, apart from row 0, whose lateral G is set to 0.
        /// </summary>
        public void calcRadiusAndLatyAcc()
        {
            int idxSpeed = getIndex("Speed(GPS)[km/h]");
            int idxTime = getIndex("progtime[ms]");
            int idxDx = getIndex("xMetric[m]");
            int idxDy = getIndex("yMetric[m]");
            idxGYBin = getIndex("lat-y acc[G]");
            idxRBin = getIndex("Radius[m]");

            float carBodyLenXY = 200;//回転半径の上限　この数値を超えた場合はデータがない事にして、Resultを置き換える
            double prevLaty = 0;
            double prevLatyResult = 0;

            int rowCoutn = data.Count;
            if (rowCoutn == 0) return;
            if (idxSpeed >= 0)
            {
                data[0][idxGYBin] = 0;
                for (int i = 2; i < rowCoutn - 2; i++)
                {
                    float[] now = data[i];
                    float[] next = data[i + 1];
                    float[] prev = data[i - 1];

                    //回転半径
                    float[] prev2 = data[searchNearestIndexDigit(now[idxTime] + calcRofsMs, null, false)];
                    float[] prev3 = data[searchNearestIndexDigit(now[idxTime] - calcRofsMs, null, false)];
                    double L1 = calcLen(idxDx, idxDy, prev3, now);
                    double L2 = calcLen(idxDx, idxDy, prev2, now);
                    double L3 = calcLen(idxDx, idxDy, prev2, prev3);

                    // Heron's form gives four times the triangle area, so L1·L2·L3/S0 is the
                    // radius of the circle through the three points. Collinear points, or a radius
                    // above 200, are capped at 200.
                    double S0 = Math.Sqrt(Math.Abs((L1 + L2 + L3) * (L2 + L3 - L1) * (L1 - L2 + L3) * (L1 + L2 - L3)));
                    double R = 0d;
                    if (S0 != 0)
                    {
                        R = L1 * L2 * L3 / S0;
                    }
                    if (S0 == 0 || R > carBodyLenXY)
                    {
                        R = carBodyLenXY;
                    }

                    //フィルタ処理
                    now[idxRBin] = (float)((0.2 * R + 0.02 * prev[idxRBin]) / (0.22));
                    if (now[idxRBin] > carBodyLenXY) now[idxRBin] = carBodyLenXY;

                    //ラテラルG
                    double dKM = calcLen(idxDx, idxDy, now, next);
                    double dt = (next[idxTime] - now[idxTime]) / 1000.0;
                    double meterPs = dKM / dt;
                    //フィルタ処理
                    meterPs = (0.2 * meterPs + filter * prevLaty) / (filter + 0.2);

                    double Vms = meterPs;//区間速度m/s
                    // Speed over the next step, smoothed, gives v²/R. For example, 10 m/s on a 50
                    // radius gives about 0.204 G.
                    double latG = Vms * Vms / R / 9.8;

                    //ここから方位角補正　単純に方位角を微分する
                    prev2 = data[i - 2];
                    prev3 = data[i];
                    double l1 = calcLen(idxDx, idxDy, prev2, prev3);
                    double val1 = Math.Abs(prev2[idxDx] - prev3[idxDx]);
                    if (prev2[idxDx] > prev3[idxDx]) val1 *= -1;
                    if (prev2[idxDy] > prev3[idxDy]) val1 *= -1;
                    // Signed direction of the segment from i-2 to i, and below from i to i+2.
                    // Their difference in degrees, folded by 180 beyond ±100, sets the turn
                    // direction.
                    double head1 = Math.Asin(val1 / l1);

                    prev2 = prev3;
                    prev3 = data[i + 2];
                    double l2 = calcLen(idxDx, idxDy, prev2, prev3);
                    double val2 = Math.Abs(prev2[idxDx] - prev3[idxDx]);
                    if (prev2[idxDx] > prev3[idxDx]) val2 *= -1;
                    if (prev2[idxDy] > prev3[idxDy]) val2 *= -1;
                    double head2 = Math.Asin(val2 / l2);

                    double latHead = 360 * ((head2 - head1) / (2 * Math.PI));
                    if (latHead < -100) latHead += 180;
                    if (latHead > 100) latHead -= 180;
                    // The negation also catches NaN, which Math.Asin returns when a segment has
                    // zero length (0/0).
                    if (!(latHead >= 0))
                    {
                        latG = -1 * Math.Abs(latG);
                    }

                    //あきらかに外れた値に予備対応
                    if (latG > 2) latG = 2;
                    if (latG < -2) latG = -2;

                    //フィルタ処理
                    latG = (0.2 * latG + 0.5 * filter * prevLatyResult) / (0.5 * filter + 0.2);
                    now[idxGYBin] = (float)(latG);

                    //次処理用に値を確保
                    prevLaty = meterPs;
                    prevLatyResult = latG;
                }
            }
        }

        /// <summary>
        /// Straight-line distance between two rows in the given x and y columns.
        /// </summary>
        static double calcLen(int idxX, int idxY, float[] prev3, float[] now)
        {
            return Math.Sqrt(Math.Pow(prev3[idxX] - now[idxX], 2) + Math.Pow(prev3[idxY] - now[idxY], 2));
        }
        /// <summary>
        /// バイナリからヘッダ部をパースする
        /// </summary>
        /// <param name="bin"></param>
        void parseBinTextHeader(byte[] bin)
        {
            using (var stream = new MemoryStream(bin))
            using (var reader = new StreamReader(stream))
            {
                stream.Seek(2, SeekOrigin.Begin);
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line.Length == 0)
                        break;
                    var tokens = line.Split('=');
                    if (tokens.Length == 2)
                        switch (tokens[0])
                        {
                            case "orgUnixtimeMs":
                                orgUnixtimeMs = double.Parse(tokens[1]);
                                break;
                            case "orgLonx128":
                                orgLonx128 = double.Parse(tokens[1]);
                                break;
                            case "orgLaty128":
                                orgLaty128 = double.Parse(tokens[1]);
                                break;
                            case "mac":
                                mac = tokens[1];
                                break;
                        }
                    else
                        legends.Add(line);
                }
            }
        }
        /// <summary>
        /// Span between the first and last rows, for example progtime 1000 to 61000 gives 60000. It
        /// is 0 with fewer than two rows or a missing column.
        /// </summary>
        float getMaxProtimeOrDistance(string type)
        {
            int cnt = data.Count;
            if (cnt < 2) return 0;
            int index = getIndex(type);
            if (index == -1) return 0;
            return data[cnt - 1][index] - data[0][index];
        }

        String join(float[] ary)
        {
            string[] ret = new string[ary.Length];
            for (int i = 0; i < ary.Length; i++)
                ret[i] = ary[i] + "";

            return join(ret);
        }

        /// <summary>
        /// Comma-joins the values with no trailing comma.
        /// </summary>
        String join(string[] ary)
        {
            string ret = "";
            for (int i = 0; i < ary.Length - 1; i++)
                ret += ary[i] + ",";
            ret += ary[ary.Length - 1];
            return ret;
        }
    }
}
