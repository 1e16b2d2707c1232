/*
 * Checks each schedule-rule method of MatchWithMatchData on fixed 2026 dates. Each check passes a
 * start and a current time to InitData, then gives the rule's XML fragment and asserts whether
 * that moment matches.
 */
using System;
using Xunit;

namespace MatchData.Tests
{
    /// <summary>
    /// March 2026 begins on a Sunday; the start is Wednesday 4 March 2026 at 08:00.
    /// </summary>
    public class MatchWithMatchDataTests
    {
        private static readonly DateTime Start = new DateTime(2026, 3, 4, 8, 0, 0);

        /// <summary>
        /// Each check builds a new instance, so no InitData state from an earlier assertion carries
        /// over.
        /// </summary>
        private static MatchWithMatchData At(DateTime now)
        {
            MatchWithMatchData match = new MatchWithMatchData();
            match.InitData(Start, now);
            return match;
        }

        /// <summary>
        /// Every day is taken at 08:00, the start's own time, so only the date differs from the
        /// start.
        /// </summary>
        private static DateTime Day(int month, int day)
        {
            return new DateTime(2026, month, day, 8, 0, 0);
        }

        [Fact]
        public void StartDateTimeMatchesWithinTwentySecondsOfItsTimeFromItsDateOn()
        {
            string xml = "<StartDateTime>" + Start.ToString("o") + "</StartDateTime>";
            // 10 seconds past 08:00 lies within the window and 30 seconds past does not. 3 March
            // comes before the start date.
            Assert.True(At(Day(3, 10).AddSeconds(10)).StartDateTimeFunction(xml));
            Assert.False(At(Day(3, 10).AddSeconds(30)).StartDateTimeFunction(xml));
            Assert.False(At(Day(3, 3)).StartDateTimeFunction(xml));
        }

        [Fact]
        public void EndDateMatchesUpToItsLastDay()
        {
            // The end date is midnight on 10 March. 23:00 that day still matches, while 00:30 on
            // 11 March does not.
            string xml = "<EndDate>" + new DateTime(2026, 3, 10, 0, 0, 0, DateTimeKind.Local).ToString("o") + "</EndDate>";
            Assert.True(At(new DateTime(2026, 3, 10, 23, 0, 0)).EndDateFunction(xml));
            Assert.False(At(new DateTime(2026, 3, 11, 0, 30, 0)).EndDateFunction(xml));
        }

        [Fact]
        public void DailyRecurrenceMatchesEveryDaysInterval()
        {
            string xml = "<DailyRecurrence><DaysInterval>3</DaysInterval></DailyRecurrence>";
            // 10 March is 6 days after 4 March, a multiple of 3. 11 March is 7 days after, which
            // is not.
            Assert.True(At(Day(3, 10)).DailyRecurrenceFunction(xml));
            Assert.False(At(Day(3, 11)).DailyRecurrenceFunction(xml));
        }

        [Fact]
        public void WeeklyRecurrenceMatchesItsDaysInTheWeeksItCounts()
        {
            // WeeksInterval 1 counts the start's week, the next, and then every second week.
            string xml = "<WeeklyRecurrence><WeeksInterval>1</WeeksInterval><DaysOfWeek><Monday>false</Monday><Tuesday>true</Tuesday></DaysOfWeek></WeeklyRecurrence>";
            // With weeks counted from Sunday 1 March, the counted weeks begin on 1, 8 and 22
            // March, so Tuesday 24 matches. Tuesday 17 falls in the skipped week of 15 March.
            // Monday 23 is in a counted week, but Monday is false.
            Assert.True(At(Day(3, 24)).WeeklyRecurrenceFunction(xml));
            Assert.False(At(Day(3, 17)).WeeklyRecurrenceFunction(xml));
            Assert.False(At(Day(3, 23)).WeeklyRecurrenceFunction(xml));
        }

        [Fact]
        public void MonthlyRecurrenceMatchesItsDaysAndRangesInItsMonths()
        {
            string xml = "<MonthlyRecurrence><Days>5,10-12</Days><MonthsOfYear><March>true</March><April>false</April></MonthsOfYear></MonthlyRecurrence>";
            // 5 is listed and 11 falls within 10-12, while 13 is outside both. 11 April fails
            // because April is false.
            Assert.True(At(Day(3, 5)).MonthlyRecurrenceFunction(xml));
            Assert.True(At(Day(3, 11)).MonthlyRecurrenceFunction(xml));
            Assert.False(At(Day(3, 13)).MonthlyRecurrenceFunction(xml));
            Assert.False(At(Day(4, 11)).MonthlyRecurrenceFunction(xml));
        }

        [Fact]
        public void MonthlyDOWRecurrenceMatchesItsDayInTheWeekOfTheMonth()
        {
            string months = "<MonthsOfYear><March>true</March></MonthsOfYear>";
            string firstSunday = "<MonthlyDOWRecurrence><WhichWeek>FirstWeek</WhichWeek><DaysOfWeek><Sunday>true</Sunday></DaysOfWeek>" + months + "</MonthlyDOWRecurrence>";
            // 1 March 2026 is the month's first Sunday and 8 March its second. 1 February is also
            // a first Sunday, but February is not among the months.
            Assert.True(At(Day(3, 1)).MonthlyDOWRecurrenceFunction(firstSunday));
            Assert.False(At(Day(3, 8)).MonthlyDOWRecurrenceFunction(firstSunday));
            Assert.False(At(new DateTime(2026, 2, 1, 8, 0, 0)).MonthlyDOWRecurrenceFunction(firstSunday));

            string lastTuesday = "<MonthlyDOWRecurrence><WhichWeek>LastWeek</WhichWeek><DaysOfWeek><Tuesday>true</Tuesday></DaysOfWeek>" + months + "</MonthlyDOWRecurrence>";
            // The Tuesdays of March 2026 are the 3rd, 10th, 17th, 24th and 31st, so only the 31st
            // is the last one.
            Assert.True(At(Day(3, 31)).MonthlyDOWRecurrenceFunction(lastTuesday));
            Assert.False(At(Day(3, 24)).MonthlyDOWRecurrenceFunction(lastTuesday));
        }
    }
}
