/*
 * Checks that YelpTimeAgoFormatter turns a UTC time into text such as "5 mins", falls back to a
 * short date for old times, and gives null for input that is not a time.
 */
using System;
using Xunit;
using Yelper.Phone.ValueConverters;

public class TimeAgoTests
{
    static object Format(object value) => new YelpTimeAgoFormatter().Convert(value, typeof(string), null, null);
    /// <summary>
    /// The span grows slightly before Convert runs, and the whole units still hold: 61 minutes
    /// gives "1 hour", not "2 hours".
    /// </summary>
    static object Ago(TimeSpan span) => Format(DateTime.UtcNow - span);

    [Fact]
    public void SaysHowLongAgoAYelpWasPosted()
    {
        var lastWeek = DateTime.UtcNow.AddDays(-7);
        // A week-old time is formatted as day and month with the current culture.
        Assert.Equal(string.Format("{0:d MMM}", lastWeek), Format(lastWeek));
        Assert.Equal("3 hours", Ago(TimeSpan.FromHours(3)));
        Assert.Equal("1 hour", Ago(TimeSpan.FromMinutes(61)));
        Assert.Equal("5 mins", Ago(TimeSpan.FromMinutes(5)));
        Assert.Equal("1 min", Ago(TimeSpan.FromSeconds(61)));
        Assert.Equal("10 seconds", Ago(TimeSpan.FromSeconds(10)));
        Assert.Equal("1 second", Ago(TimeSpan.FromSeconds(1)));
        Assert.Null(Format("yesterday"));
    }
}
