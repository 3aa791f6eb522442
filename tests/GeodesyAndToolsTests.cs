/*
 * xUnit tests for the lap library's GPS export, geodesy helpers, course point lookup, byte-order
 * streams, Unix-time conversion and platform hook. The export test builds on
 * LapTableTests.straightLap. The Unix-time and platform tests change process-wide state (the TZ
 * variable and Platform.instance) and restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LapCommon;
using RenvaTec.AppVm;
using Xunit;

public class Dp3ExportTests
{
    [Fact]
    public void ExportWritesTheGpsTrackBackInDegrees()
    {
        var list = LapTableTests.straightLap(3);
        byte[] bin = list.ToDp3Bin();
        // Each row is four 8-byte doubles, read below as Unix ms, longitude, latitude and speed,
        // so 3 rows make 96 bytes.
        Assert.Equal(3 * 4 * 8, bin.Length);
        using (var br = new BinaryReader(new MemoryStream(bin)))
        {
            // Skips rows 0 and 1; row 2 lies 200 ms after the origin time, with speed 36 + 2.
            br.ReadBytes(2 * 4 * 8);
            Assert.Equal(1700000000000 + 200, br.ReadDouble());
            double lon = br.ReadDouble(), lat = br.ReadDouble();
            Assert.Equal(38, br.ReadDouble());
            // Converted back to metres, row 2 lies 12 m east and 16 m north (6 and 8 m a row),
            // checked to one decimal place.
            var xy = FLSingleton.convLatLonDegToMeter(lon, lat, 139.5, 35.9);
            Assert.Equal(12, xy[0], 1);
            Assert.Equal(16, xy[1], 1);
        }
        // A second export must give the same bytes.
        Assert.Equal(bin, list.ToDp3Bin());
    }
}

public class GeodesyTests
{
    [Fact]
    public void LengthsAndConversions()
    {
        // one second of latitude is 31 m, of longitude 30.92 m times cos(lat)
        Assert.Equal(31, FLSingleton.getLineLengthDeg(139.0, 35.0, 139.0, 35.0 + 1 / 3600.0), 6);
        // At 60 degrees of latitude the cosine is 0.5, so one second of longitude is 15.46 m.
        Assert.Equal(30.92 * Math.Cos(60 * Math.PI / 180), FLSingleton.getLineLengthDeg(new double[] { 10, 60 }, new double[] { 10 + 1 / 3600.0, 60 }), 6);
        // 128 units along the second axis must measure 31 m, the same as one second of latitude
        // above.
        Assert.Equal(31, FLSingleton.getLineLength128(0, 0, 0, 128), 6);

        // A point west and north of the origin must give negative x and positive y, so x points
        // east and y points north.
        var m = FLSingleton.convLatLonDegToMeter(139.499, 35.901, 139.5, 35.9);
        Assert.True(m[0] < 0 && m[1] > 0);
        var deg = FLSingleton.convMeterToLatLonDeg(m[0], m[1], 139.5, 35.9);
        Assert.Equal(139.499, deg[0], 5);
        Assert.Equal(35.901, deg[1], 5);
        // Negating the offsets mirrors the point through the origin, giving 139.501 and 35.899.
        deg = FLSingleton.convMeterToLatLonDeg(-m[0], -m[1], 139.5, 35.9);
        Assert.Equal(139.501, deg[0], 5);
        Assert.Equal(35.899, deg[1], 5);

        // Differences wrap around a full turn: from 170 to -170 is 20 degrees across 180, and 400
        // is 40, which is 30 past 10.
        Assert.Equal(20, FLSingleton.getDeltaDegree(170, -170), 4);
        Assert.Equal(30, FLSingleton.getDeltaDegree(10, 400), 4);
    }

    [Fact]
    public void SpecSIsSetOnTheSingleton()
    {
        // The test passes only if setSpecS and isSpecS reach the same instance.
        FLSingleton.getInstance().setSpecS();
        Assert.True(FLSingleton.getInstance().isSpecS());
    }
}

public class CourseMgrTests
{
    [Fact]
    public void NearPointsSortedByDistance()
    {
        // The blank line yields no point, which leaves three.
        var mgr = new CourseMgr(new List<string> { "far,139.02,35.0", "", "near,139.0,35.001", "mid,139.0,35.005" });
        Assert.Equal(3, mgr.pois.Count);
        // With a 1000 m limit, near lies at about 112 m and mid at about 558 m. far, 0.02 degrees
        // east, lies at about 1824 m and is dropped. The rest come nearest first.
        var near = mgr.getPoiList(139.0, 35.0, 1000);
        Assert.Equal(new[] { "near", "mid" }, near.ConvertAll(p => p.name));
    }

    [Fact]
    public void OkegawaIsPenalisedOnTheLimitOnly()
    {
        // 0.0085 deg of latitude is 948.6 m, 1043.5 m with the penalty
        var mgr = new CourseMgr(new List<string> { "okegawa,139.0,35.0085", "other,139.0,35.0086", "okegawa2,139.0,35.0001" });
        // okegawa at 948.6 m would pass the 1000 m limit, but with the penalty it is dropped;
        // other at 959.8 m and okegawa2 at 11 m stay.
        Assert.Equal(new[] { "okegawa2", "other" }, mgr.getPoiList(139.0, 35.0, 1000).ConvertAll(p => p.name));
    }

    [Fact]
    public void UnusableLinesThrow()
    {
        // A list with no usable point throws, and so do a whitespace-only line and a non-numeric
        // latitude.
        Assert.Throws<FormatException>(() => new CourseMgr(new List<string> { "", "" }));
        Assert.Throws<FormatException>(() => new CourseMgr(new List<string> { "   " }));
        Assert.Throws<FormatException>(() => new CourseMgr(new List<string> { "a,139.0,north" }));
    }
}

public class ByteOrderTests
{
    [Fact]
    public void ReverseByDefaultAndNativeWhenSetOff()
    {
        var memory = new MemoryStream();
        var bw = new BinaryWriterEx(memory);
        // Writes use reversed order until setEndian(false), so the first Int32 starts with the
        // native last byte and the second with the native first byte.
        bw.Write(0x01020304);
        bw.setEndian(false);
        bw.Write(0x01020304);
        bw.Write((ushort)0x0506);
        bw.Flush();
        byte[] native = BitConverter.GetBytes(0x01020304);
        byte[] bytes = memory.ToArray();
        Assert.Equal(native[3], bytes[0]);
        Assert.Equal(native[0], bytes[4]);

        // The reader mirrors the writer: the first value is reversed, and after setEndian(false)
        // values are native.
        var br = new BinaryReaderEx(new MemoryStream(bytes));
        Assert.Equal(0x01020304, br.ReadInt32());
        br.setEndian(false);
        Assert.Equal(0x01020304, br.ReadInt32());
        Assert.Equal(0x0506, br.ReadUInt16());
    }
}

public class UtilTests
{
    [Fact]
    public void UnixTimeBothWays()
    {
        // Milliseconds count from the Unix epoch in UTC; the seconds version drops the 250 ms.
        var dt = new DateTime(2026, 12, 14, 6, 57, 6, 250, DateTimeKind.Utc);
        Assert.Equal(1797231426250, Util.getUnixtimeMs(dt));
        Assert.Equal(1797231426, Util.GetUnixTime(dt));
        Assert.Equal(dt, Util.GetDateTimeFromUnixTimeMs(1797231426250).ToUniversalTime());

        // Local times count from UTC too, in a zone (read from TZ under Mono) nine hours ahead.
        string tz = Environment.GetEnvironmentVariable("TZ");
        // ClearCachedData makes TimeZoneInfo read the new TZ, both here and when it is restored
        // below.
        Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
        TimeZoneInfo.ClearCachedData();
        try
        {
            // A local DateTime made from the milliseconds must convert back to the same
            // milliseconds.
            Assert.Equal(1797231426250, Util.getUnixtimeMs(Util.GetDateTimeFromUnixTimeMs(1797231426250)));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }
}

public class PlatformTests
{
    class RecordingPlatform : IPlatform
    {
        public List<string> calls = new List<string>();
        public void console(string msg) { calls.Add("console " + msg); }
        public void saveBin(string path, byte[] bytes) { calls.Add("saveBin " + path + " " + bytes.Length); }
    }

    [Fact]
    public void HandsOnToTheCallersPlatform()
    {
        // With no instance set, both calls must complete without throwing, and nothing records
        // them.
        Platform.instance = null;
        Platform.console("nobody");
        Platform.saveBin("none.bin", new byte[1]);
        var platform = new RecordingPlatform();
        Platform.instance = platform;
        try
        {
            Platform.console("hello");
            Platform.saveBin("lap.bin", new byte[3]);
        }
        finally
        {
            // Platform.instance is static, so it is cleared for the other tests.
            Platform.instance = null;
        }
        // Only the calls made while the recorder was installed appear, with saveBin reporting the
        // byte count.
        Assert.Equal(new[] { "console hello", "saveBin lap.bin 3" }, platform.calls);
    }
}
