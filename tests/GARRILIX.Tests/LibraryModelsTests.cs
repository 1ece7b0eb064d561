/*
 * Tests Cyrotor helpers: in-place sorting of an ObservableCollection, the two grouping types, and
 * change tracking in PersistentObservableObject. It also tests DateTimeUtils time and stamp
 * formatting, including under a culture with a non-Gregorian calendar.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Cyrotor.Extensions;
using Cyrotor.Helpers;
using Cyrotor.ViewModels;
using Xunit;

namespace GARRILIX.Tests
{
    public class LibraryModelsTests
    {
        [Fact]
        public void CollectionsSortInPlaceAndGroupUnderAKey()
        {
            var names = new ObservableCollection<string> { "Oak", "Birch", "Maple" };
            int changes = 0;
            names.CollectionChanged += (s, e) => changes++;
            // Sort reorders the same collection and raises CollectionChanged while doing so.
            names.Sort(n => n);
            Assert.Equal(new[] { "Birch", "Maple", "Oak" }, names);
            Assert.True(changes > 0);
            // Sorting by length in descending order keeps Birch and Maple, both five letters, in
            // their existing order, with Oak last. Ties are not reordered.
            names.SortDesc(n => n.Length);
            Assert.Equal(new[] { "Birch", "Maple", "Oak" }, names);
            names.SortDesc(n => n);
            Assert.Equal(new[] { "Oak", "Maple", "Birch" }, names);

            var grouping = new Grouping<char, string>('M', new[] { "Maple", "Mall" });
            Assert.Equal('M', grouping.Key);
            Assert.Equal(2, grouping.Count);

            // Grouping by length puts Oak and Elm in the first group, with key 3. The group
            // collection takes its key and items from that grouping.
            var group = new ObservableGroupCollection<int, string>(new[] { "Oak", "Elm", "Maple" }.GroupBy(n => n.Length).First());
            Assert.Equal(3, group.Key);
            Assert.Equal(new[] { "Oak", "Elm" }, group);
        }

        /// <summary>
        /// Its setter goes through SetProperty, so the base class sees each change to Name.
        /// </summary>
        class Tracked : PersistentObservableObject
        {
            string _name;
            public string Name { get => _name; set => SetProperty(ref _name, value); }
        }

        [Fact]
        public void ChangesCountOnlyInEditModeUntilPersisted()
        {
            // A change before BeginEditMode is not counted, and SetUpdated outside edit mode
            // leaves Updated false.
            var tracked = new Tracked();
            tracked.Name = "before";
            tracked.SetUpdated();
            Assert.False(tracked.Updated);

            tracked.BeginEditMode();
            tracked.Name = "during";
            Assert.True(tracked.Updated);

            // Persist clears Updated, and a later change is not counted until BeginEditMode is
            // called again.
            tracked.Persist();
            Assert.False(tracked.Updated);
            tracked.Name = "after";
            Assert.False(tracked.Updated);
            tracked.BeginEditMode();
            tracked.SetUpdated();
            Assert.True(tracked.Updated);
        }

        [Fact]
        public void DateTimeUtilsFormatTimesAndStamps()
        {
            // Times use the 12-hour form, so the midnight hour reads as 12 AM and noon as 12 PM. A
            // duration longer than a day counts whole hours: 1 day, 2 hours and 5 minutes gives
            // "26 Hrs. 5 Mins.".
            Assert.Equal("12:05 AM", DateTimeUtils.TimeSpanToTimeString(new TimeSpan(0, 5, 0)));
            Assert.Equal("12:30 PM", DateTimeUtils.TimeSpanToTimeString(new TimeSpan(12, 30, 0)));
            Assert.Equal("11:59 PM", DateTimeUtils.TimeSpanToTimeString(new TimeSpan(23, 59, 0)));
            Assert.Equal("26 Hrs. 5 Mins.", DateTimeUtils.TimeSpanHoursMinutesString(new TimeSpan(1, 2, 5, 0)));

            var when = new DateTime(2026, 12, 18, 14, 7, 9);
            // The stamp has no separators, and the database formats are wrapped in single quotes.
            Assert.Equal("20261218140709", DateTimeUtils.DateTimeStampText(when));
            Assert.Equal("'2026-12-18'", DateTimeUtils.DbDateFormat(when));
            Assert.Equal("'2026-12-18 14:07:09'", DateTimeUtils.DbDateTimeFormat(when));
            // U+202F is the narrow no-break space that newer ICU data puts before AM/PM in en-US.
            // Replacing it with a plain space lets the check hold with either kind of data.
            Assert.Equal("2:07 PM", DateTimeUtils.TimeTextInEN_US(when).Replace('\u202F', ' '));
            // Seconds are dropped, so 14:07:09 gives 14:07 and a time of 6:45:30 gives 6:45 on
            // that date.
            Assert.Equal(new TimeSpan(14, 7, 0), DateTimeUtils.TimeFromDateTime(when));
            Assert.Equal(new DateTime(2026, 12, 18), DateTimeUtils.DateFromDateTime(when));
            Assert.Equal(new DateTime(2026, 12, 18, 6, 45, 0), DateTimeUtils.DateFromDateAndTime(when, new TimeSpan(6, 45, 30)));

            // A device whose culture counts years in another calendar still gives the database Gregorian dates.
            var culture = CultureInfo.CurrentCulture;
            // th-TH uses the Thai Buddhist calendar, whose year number is 543 higher, so a format
            // that follows the current culture would change the year.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                Assert.Equal("20261218140709", DateTimeUtils.DateTimeStampText(when));
                Assert.Equal("'2026-12-18'", DateTimeUtils.DbDateFormat(when));
                Assert.Equal("'2026-12-18 14:07:09'", DateTimeUtils.DbDateTimeFormat(when));
            }
            finally
            {
                // The culture is restored in finally so that a failed assertion does not leave
                // later tests running under th-TH.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
