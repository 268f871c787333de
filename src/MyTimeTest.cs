/*
 * Shows MyTime.UtcNow as month/day 24-hour time in a debug item.
 */
using System;
using common;
using common.FloatingDebug;

internal class MyTimeTest {
    [Item("Utils", "ServerUtc", ItemAttribute.Type.ReadText)]
    private static string UtcNow() {
        return MyTime.UtcNow.ToString("MM/dd HH:mm:ss");
    }
}
