/*
 * xUnit tests for InnerDataList. They cover appending and updating rows, CSV and binary round
 * trips, loading a time window or a split binary, interpolated lookups by time or distance,
 * separate Scope cursors, heading wrap-around, and the derived acceleration and radius columns.
 * straightLap builds a straight run of 10 m a row, with speed 36 plus the row number, so each
 * expected value can be worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LapCommon;
using RenvaTec.AppVm;
using RenvaTec.Data;
using Xunit;
using SearchMode = RenvaTec.AppVm.AnalyzeVm.SearchMode;

public class LapTableTests
{
    /// <summary>
    /// The saved columns; straightLap fills each row in this order.
    /// </summary>
    const string SavedLegends = "progtime[ms],xMetric[m],yMetric[m],Speed(GPS)[km/h]";

    // Rows every 100 ms from startMs, moving 6 m east and 8 m north a row, speed 36 + row number.
    internal static InnerDataList straightLap(int rows, float startMs = 0, string legends = SavedLegends)
    {
        var list = new InnerDataList { orgUnixtimeMs = 1700000000000, orgLonx128 = 139.5 * 460800, orgLaty128 = 35.9 * 460800, mac = "00:11" };
        list.setLegends(legends);
        for (int i = 0; i < rows; i++)
        {
            // The row length follows the legends, so extra legend columns, as in
            // DerivedValueTests, stay zero.
            var row = new float[list.legends.Count];
            row[0] = startMs + 100 * i; row[1] = 6 * i; row[2] = 8 * i; row[3] = 36 + i;
            list.appendData(row);
        }
        return list;
    }

    [Fact]
    public void TableTakesRowsUpdatesThemAndWritesCsv()
    {
        var list = straightLap(2);
        list.updateData(1, 3, 40.5f);
        // CSV lines end in CRLF, and the update has changed row 1's speed to 40.5.
        Assert.Equal("progtime[ms],xMetric[m],yMetric[m],Speed(GPS)[km/h]\r\n0,0,0,36\r\n100,6,8,40.5\r\n", list.ToCSV());
        // Rows must match the four legends: a wrong length or null throws FormatException, and a
        // row or column out of range throws IndexOutOfRangeException.
        Assert.Throws<FormatException>(() => list.appendData(new float[5]));
        Assert.Throws<FormatException>(() => list.appendData(null));
        Assert.Throws<IndexOutOfRangeException>(() => list.updateData(2, 0, 1));
        Assert.Throws<IndexOutOfRangeException>(() => list.updateData(0, 4, 1));
    }

    [Fact]
    public void BinaryLoadsWholeWithDistanceAndHeading()
    {
        var saved = straightLap(20);
        byte[] bin = saved.ToBinary();
        // Both binary writers must give identical bytes.
        Assert.Equal(bin, saved.ToBinary1());
        // The last 16 bytes are row 19, so each row of four floats takes 16 bytes.
        Assert.Equal(saved.getRowBytes(saved.data[19]), bin.Skip(bin.Length - 16).ToArray());

        var list = new InnerDataList(bin);
        Assert.Equal(1700000000000, list.orgUnixtimeMs);
        Assert.Equal("00:11", list.mac);
        Assert.Equal(20, list.data.Count);
        // Loading adds Distance and Heading columns.
        int idxDist = list.getIndex("Distance[m]");
        Assert.Equal(0, list.data[0][idxDist]);
        // Each row moves sqrt(6² + 8²) = 10 m, so row 19 lies 190 m from the start.
        Assert.Equal(190, list.data[19][idxDist], 3);
        // atan2(6, 8) is 36.87 degrees east of north.
        Assert.Equal(36.87, list.data[5][list.getIndex("Heading[deg]")], 2);
        Assert.Equal(190, list.getMaxDistance(), 3);
        Assert.Equal(1900, list.getMaxProgTime());
    }

    [Fact]
    public void BinaryLoadsATimeWindow()
    {
        // Starting at origin + 500 ms with a 400 ms span selects rows 5 to 9, both ends included.
        var list = new InnerDataList(straightLap(20).ToBinary(), 1700000000000 + 500, 400);
        Assert.Equal(new float[] { 500, 600, 700, 800, 900 }, list.data.Select(r => r[0]));
        // Distance restarts at 0 at the first loaded row.
        Assert.Equal(new float[] { 0, 10, 20, 30, 40 }, list.data.Select(r => (float)Math.Round(r[list.getIndex("Distance[m]")], 3)));
    }

    [Fact]
    public void FurtherChunksCarryAPartialRowAndKeepDistances()
    {
        byte[] bin = straightLap(20).ToBinary();
        // 37 bytes are two 16-byte rows plus 5 bytes, so the cut drops rows 18 and 19 and the end
        // of row 17, which leaves 17 whole rows.
        var list = new InnerDataList(bin.Take(bin.Length - 37).ToArray());
        Assert.Equal(17, list.data.Count);
        // The tail comes in as a further chunk. Row 17 must be rebuilt from the 11 bytes held over
        // and the 5 new ones, and distance must carry on from 160 m as if the file had been loaded
        // whole.
        list.parseBinaryBody(bin.Skip(bin.Length - 37).ToArray(), 0, double.MaxValue);
        var whole = new InnerDataList(bin);
        int idxDist = whole.getIndex("Distance[m]");
        Assert.Equal(whole.data.Select(r => r[idxDist]), list.data.Select(r => r[idxDist]));
    }

    [Fact]
    public void LookUpsByProgressiveTimeAndDistance()
    {
        var list = new InnerDataList(straightLap(20).ToBinary());
        int idxSpeed = list.getIndex("Speed(GPS)[km/h]");
        // 150 ms lies halfway between rows 1 and 2, whose speeds are 37 and 38, giving 37.5.
        Assert.Equal(37.5, list.getInterMidiValue(150, idxSpeed), 3);
        // The nearest row to 230 ms is row 2, at 200 ms.
        Assert.Equal(2, list.searchNearestIndexDigit(230));

        list.setSearchMode(SearchMode.DISTANCE);
        // By distance, 25 m lies halfway between rows 2 and 3 (20 and 30 m), whose speeds are 38
        // and 39.
        Assert.Equal(38.5, list.getInterMidiValue(25, idxSpeed, null, false), 3);
        // The nearest row to 27 m is row 3, at 30 m.
        Assert.Equal(3, list.searchNearestIndexDigit(27, null, false));
    }

    [Fact]
    public void ProgressiveTimeCountsFromTheFirstLoadedRow()
    {
        // Loading from + 500 ms makes row 0 the original row 5, with progtime 500 and speed 41.
        var list = new InnerDataList(straightLap(20).ToBinary(), 1700000000000 + 500);
        int idxSpeed = list.getIndex("Speed(GPS)[km/h]");
        // Keys count from that first row: 100 becomes progtime 600, which is row 1, and 600
        // becomes 1100, which is row 6.
        Assert.Equal(1, list.searchNearestIndexDigit(100));
        Assert.Equal(6, list.searchNearestIndexDigit(600));
        Assert.Equal(42, list.getInterMidiValue(100, idxSpeed), 3);
        Assert.Equal(47, list.getInterMidiValue(600, idxSpeed), 3);
        // without progressive time the key is absolute
        Assert.Equal(1, list.searchNearestIndexDigit(600, null, false));
    }

    [Fact]
    public void ScopesAreSeparateCursorsRewoundBySearchMode()
    {
        var list = straightLap(20);
        var front = new Scope(list);
        var back = new Scope(list);
        list.scopeList.Add(front);
        list.scopeList.Add(back);
        // Each Scope keeps its own position, so front searching 310 and then back to 190 is not
        // disturbed by back searching 1790.
        Assert.Equal(3, list.searchNearestIndexDigit(310, front));
        Assert.Equal(18, list.searchNearestIndexDigit(1790, back));
        Assert.Equal(2, list.searchNearestIndexDigit(190, front));
        // Setting the search mode, even to the mode already in use, resets every scope in
        // scopeList.
        list.setSearchMode(SearchMode.TIME);
        Assert.Equal(0, back.preSerchIndexDigitIndex);
        // The nearest row to 1720 is row 17, at 1700.
        Assert.Equal(17, list.searchNearestIndexDigit(1720, back));
    }

    [Fact]
    public void HeadingIsInterpolatedAcrossTheSouth()
    {
        var list = new InnerDataList();
        list.setLegends("progtime[ms],Heading[deg]");
        list.appendData(new float[] { 0, 170 });
        list.appendData(new float[] { 100, -170 });
        list.appendData(new float[] { 200, -160 });
        // The last argument makes values interpolate as angles: 170 to -170 crosses 180 by a
        // 20-degree gap, so 25 ms gives 175 and 75 ms gives -175.
        Assert.Equal(175, list.getInterMidiValue(25, 1, null, true, true), 3);
        Assert.Equal(-175, list.getInterMidiValue(75, 1, null, true, true), 3);
        // -170 to -160 does not wrap, so 150 ms gives -165.
        Assert.Equal(-165, list.getInterMidiValue(150, 1, null, true, true), 3);
    }
}

public class DerivedValueTests
{
    /// <summary>
    /// Columns 4 to 6 receive longitudinal G, lateral G and radius; straightLap leaves them zero.
    /// </summary>
    const string Legends = "progtime[ms],xMetric[m],yMetric[m],Speed(GPS)[km/h],lon-x acc[G],lat-y acc[G],Radius[m]";

    [Fact]
    public void LongitudinalAccelerationFollowsTheSpeed()
    {
        var list = LapTableTests.straightLap(40, 0, Legends);
        // 1 km/h is 0.2778 m/s, which over 0.1 s is 2.78 m/s², or 0.283 G at 9.8.
        list.calcLonxAcc();
        // 1 km/h a 100 ms
        Assert.Equal(1 / 3.6 / 0.1 / 9.8, list.data[39][4], 3);
        // Row 0 must read 0.
        Assert.Equal(0, list.data[0][4]);
    }

    // A 30 m circle driven anticlockwise, step radians a row, rows every 100 ms.
    static InnerDataList circle(float startMs, double step)
    {
        var list = new InnerDataList();
        list.setLegends(Legends);
        for (int i = 0; i < 100; i++)
        {
            double a = step * i;
            // The speed column is fixed at 21.6 km/h while the positions move 30 × step metres
            // every 100 ms.
            list.appendData(new float[] { startMs + 100 * i, (float)(30 * Math.Cos(a)), (float)(30 * Math.Sin(a)), 21.6f, 0, 0, 0 });
        }
        return list;
    }

    [Theory]
    [InlineData(0, 0.02)]
    [InlineData(5000, 0.02)]
    [InlineData(0, 0.15)] // points 400 ms apart span more than 200 m2; lateral G stops at 2
    public void RadiusAndLateralAccelerationOfACircle(float startMs, double step)
    {
        // A startMs of 5000 checks that the results do not depend on the absolute time.
        var list = circle(startMs, step);
        list.calcRadiusAndLatyAcc();
        // The expected lateral G uses the speed from the positions: 6 m/s at step 0.02 gives 0.122
        // G, and 45 m/s at step 0.15 gives 6.9 G, held to 2.
        double speed = 30 * step / 0.1;
        // Row 20's radius must match the 30 m circle to within 0.05.
        Assert.Equal(30, list.data[20][6], 1);
        Assert.Equal(Math.Min(2, speed * speed / 30 / 9.8), Math.Abs(list.data[80][5]), 2);
    }

    [Fact]
    public void LoadedLapGetsDerivedValues()
    {
        var list = new InnerDataList(LapTableTests.straightLap(40).ToBinary());
        list.calcLonxAcc();
        list.calcRadiusAndLatyAcc();
        Assert.Equal(1 / 3.6 / 0.1 / 9.8, list.data[39][list.getIndex("lon-x acc[G]")], 3);
        // On the straight run, row 20's radius must be exactly 200.
        Assert.Equal(200, list.data[20][list.getIndex("Radius[m]")]);
    }
}
