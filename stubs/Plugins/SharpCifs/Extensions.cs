// Stand-in for SharpCifs.Std: the one helper of its Java-style runtime (SharpCifs.Util.Sharpen) that the app uses.
using System;

namespace SharpCifs.Util.Sharpen
{
    public static class Extensions
    {
        // Milliseconds since 1970-01-01 UTC, as Java's Date.getTime() (also called as date.GetTime()); a time of unspecified kind is local.
        public static long GetTime(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
    }
}
