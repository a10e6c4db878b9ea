using System;
using System.Globalization;
using System.Text;
using NLog;
using NLog.LayoutRenderers;

namespace CyviNor.Client.Log
{
    /// <summary>
    /// <c>${star-date}</c>: the time of the log event as a stardate, 1000 units a year counted from the year 2323.
    /// </summary>
    [LayoutRenderer("star-date")]
    public class StarDateLayoutRenderer : LayoutRenderer
    {
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            var time = logEvent.TimeStamp;
            var daysInYear = DateTime.IsLeapYear(time.Year) ? 366 : 365;
            // Day 184 of the year after 2323, a leap year, at midnight gives 1000 + 183 * 1000 /
            // 366 = 1500.00. Years before 2323 come out negative.
            var starDate = (time.Year - 2323) * 1000 + (time.DayOfYear - 1 + time.TimeOfDay.TotalDays) * 1000 / daysInYear;
            // The invariant culture keeps the decimal point a dot in every locale.
            builder.Append(starDate.ToString("0.00", CultureInfo.InvariantCulture));
        }
    }
}
