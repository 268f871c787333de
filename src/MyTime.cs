using System;

/// <summary>
/// The game's clock in UTC.
/// </summary>
public class MyTime
{
    public static DateTime UtcNow
    {
        get { return DateTime.UtcNow; }
    }

    public static long UtcNowInSecondsSince1970
    {
        get { return (long)(UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
    }
}
