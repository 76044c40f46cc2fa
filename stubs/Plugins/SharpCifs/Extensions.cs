// Stand-in for SharpCifs.Std: the helpers of its Java-style runtime (SharpCifs.Util.Sharpen) that the app uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SharpCifs.Util.Sharpen
{
    public static class Extensions
    {
        // Milliseconds since 1970-01-01 UTC, as Java's Date.getTime() (also called as date.GetTime()); a time of unspecified kind is local.
        public static long GetTime(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();

        // Java's String.replaceAll: every match of the regular expression replaced.
        public static string ReplaceAll(this string str, string regex, string replacement) => Regex.Replace(str, regex, replacement);

        // Java's List.subList: the items from fromIndex up to (not including) toIndex.
        public static IList<T> SubList<T>(this IList<T> list, int fromIndex, int toIndex) => list.Skip(fromIndex).Take(toIndex - fromIndex).ToList();
    }
}
