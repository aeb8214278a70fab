using System;
using System.Collections.Generic;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// ITimeService as the host resolves and calls it, on the PostgreSQL database of host/App.config.
public class TimeServiceTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void SystemDateTimeIsTheDatabaseClock()
    {
        DateTime time = (DateTime)Program.Call("ITimeService", "GetSystemDateTime", new JArray());
        Assert.InRange(time, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void TimeZonesListZonesWithoutANameInTheUserLocaleAndFailWhenNoneExist()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_TIMEZONES_L; DELETE FROM T_BD_TIMEZONES");
        var empty = Assert.Throws<TargetInvocationException>(() => Program.Call("ITimeService", "GetTimeZones", new JArray()));
        Assert.Equal("未获取到时区信息", empty.InnerException.Message);

        DBUtils.Execute(ctx, "INSERT INTO T_BD_TIMEZONES (FId, FNumber, FTimeOffset) VALUES (230, 'E8', 480), (231, 'W5', -300);"
            + " INSERT INTO T_BD_TIMEZONES_L (FId, FLOCALEID, FName) VALUES (230, 2052, '东八区'), (231, 1033, 'UTC-5')");
        var zones = (List<KDTimeZone>)Program.Call("ITimeService", "GetTimeZones", new JArray());
        Assert.Equal(2, zones.Count);
        KDTimeZone east = zones.Find(z => z.Id == 230);
        Assert.Equal("东八区", east.Name[2052]);
        Assert.Equal(TimeSpan.FromHours(8), east.UtcOffset);
        Assert.True(zones.Exists(z => z.Id == 231 && z.UtcOffset == TimeSpan.FromHours(-5)));
    }
}
