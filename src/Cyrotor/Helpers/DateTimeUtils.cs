/*
 * Static helpers for turning DateTime and TimeSpan values into display text, timestamps and SQL
 * literals, and for splitting a DateTime into a date part and a time part. Each helper is
 * independent. Seconds are dropped everywhere except DateTimeStampText and DbDateTimeFormat, and
 * the rebuilt DateTimes are always marked Local.
 */
using System;



 


using System.Globalization;

 

namespace Cyrotor.Helpers

{
    public class DateTimeUtils

    {

        public static string TimeTextInEN_US(DateTime dt)

        {

            var cultureInfo = new CultureInfo("en-US"); 

            // "t" is the short time pattern, so en-US output looks like "2:05 PM" whatever the
            // device culture.
            return dt.ToString("t", cultureInfo);

        }

 

        public static string DateTimeStampText(DateTime dt)

        {

            // The result is 14 zero-padded digits from year down to second. Because it uses the
            // invariant culture, stamps sort correctly as plain text.
            return (string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMddHHmmss}", dt));

        }

 

        public static TimeSpan TimeFromDateTime(DateTime dt)

        {

            // Seconds and milliseconds are dropped.
            return (new TimeSpan(dt.Hour, dt.Minute, 0));

        }

 

        public static DateTime DateFromDateTime(DateTime dt)

        {

            // Gives midnight of the same day. The Kind is always set to Local, even when the input
            // was UTC; no conversion is done.
            return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, DateTimeKind.Local);

        }

        public static DateTime DateFromDateAndTime(DateTime dt, TimeSpan ts)

        {

            // Only ts.Hours and ts.Minutes are used, so any days and seconds in the TimeSpan are
            // ignored. The Kind is forced to Local.
            return new DateTime(

                dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, 0, 0, DateTimeKind.Local);

        }

 

 

        public static string TimeSpanToTimeString(TimeSpan ts)

        {

            int hour = ts.Hours;

            // Hour 0 becomes "12 AM", 12 stays "12 PM", and 13 becomes 1. For example 13:05 gives
            // "1:05 PM". Days in the TimeSpan are ignored.
            string AmPm = (hour < 12) ? " AM" : " PM";

            hour = (hour < 12) ? hour : hour - 12;

            hour = (hour == 0) ? 12 : hour;

            return hour.ToString("") + ":" + ts.Minutes.ToString("D2") + AmPm;

        }

        public static string TimeSpanHoursMinutesString(TimeSpan ts)

        {

            // Whole days are folded into the hour count, so 1 day 2 hours 30 minutes gives "26
            // Hrs. 30 Mins.". Seconds are dropped.
            int totalhours = ts.Days * 24;

            return string.Format("{0} Hrs. {1} Mins.", ts.Hours + totalhours, ts.Minutes);

 

 

        }

 

        // *****************************************************************

        // Returns the proper date formatting for the database.  MS SQL Server requires

        // single quotes around the date.

        // yyyy-mm-dd

        public static string DbDateFormat(DateTime dt)

        {

            // The invariant culture keeps the hyphens and Western digits fixed whatever the device
            // culture.
            return "'" + dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";

        }

 

        // *****************************************************************

        // Returns the proper datetime formatting for the database.  MS SQL Server requires

        // single quotes around the date and time.

        // yyyy-mm-dd hh:mm:ss

        public static string DbDateTimeFormat(DateTime dt)

        {

            // HH is the 24-hour clock, so 2 PM is written as 14.
            return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

    }

}
