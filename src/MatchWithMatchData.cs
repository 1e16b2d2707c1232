/*
 * Evaluates one schedule against a fixed current time, one XML element per check. Each public
 * method ending in Function receives an element's outer XML and returns whether that rule holds.
 * Recurrence elements recurse into their children through the same name-plus-Function reflection
 * lookup and combine the results with AND. InitData must run first, because the checks read the
 * start and now values it stores.
 */
using System;
using System.Reflection;
using System.Xml;

namespace MatchData
{
    class MatchWithMatchData
    {
        private DateTime startDt;
        private DateTime nowDt;

        public void InitData(DateTime startDt, DateTime nowDt)
        {
            this.startDt = startDt;
            this.nowDt = nowDt;
        }

        public bool StartDateTimeFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            // True only on or after the start date and when the time of day is within 20 seconds
            // of the start's; for example, a start of 08:00:00 and a now of 08:00:15 differ by 15
            // seconds, which is a match.
            if (nowDt.Date >= startDt.Date && Math.Abs((startDt.TimeOfDay - nowDt.TimeOfDay).TotalSeconds) < 20)
                return true;

            return false;
        }
        public bool EndDateFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            DateTime endDt = DateTime.Parse(xmldoc["EndDate"].InnerText).ToLocalTime();
            // Inclusive by date, so the whole end day still matches.
            if (nowDt.Date <= endDt.Date)
                return true;

            return false;
        }

        public bool MonthlyDOWRecurrenceFunction(string xml)
        {
            bool isMatch = true;

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            // ChildNodes[0] is the recurrence element itself and its children are the individual
            // rules; once one returns false, the loop stops.
            foreach (XmlNode item in xmldoc.ChildNodes[0].ChildNodes)
            {
                MethodInfo mi = this.GetType().GetMethod(item.Name + "Function", BindingFlags.Instance | BindingFlags.Public);

                object ret = mi.Invoke(this, new object[] { item.OuterXml });

                if (isMatch)
                    isMatch &= Convert.ToBoolean(ret);
                else
                    break;
            }

            return isMatch;
        }

        /// <summary>
        /// Monthly, weekly and daily recurrence all share the same child-by-child evaluation.
        /// </summary>
        public bool MonthlyRecurrenceFunction(string xml)
        {
            return MonthlyDOWRecurrenceFunction(xml);
        }

        public bool WeeklyRecurrenceFunction(string xml)
        {
            return MonthlyDOWRecurrenceFunction(xml);
        }

        public bool DailyRecurrenceFunction(string xml)
        {
            return MonthlyDOWRecurrenceFunction(xml);
        }

        public bool WhichWeekFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            string whichWeek = xmldoc["WhichWeek"].InnerText;
            // Day 10 falling on a Wednesday (3) gives ceil(6/7)+1 = 2, so SecondWeek. A result
            // above 4 maps to "LastWeek".
            int weekOfMonth = (int)Math.Ceiling((nowDt.Day - (int)(nowDt.DayOfWeek) - 1) / 7.0) + 1;

            // Compared exactly with the label from WhichWeekToName, so the XML text must use those
            // spellings.
            return whichWeek == WhichWeekToName(weekOfMonth);
        }

        public bool DaysFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            string[] days = xmldoc["Days"].InnerText.Split(',');
            foreach (string item in days)
            {
                // Entries of three or more characters are read as an inclusive from-to range such
                // as 5-10, and shorter ones as a single day, so 1,5-10 matches day 7.
                if (item.Length >= 3)
                {
                    string[] arrDay = item.Split('-');
                    if (nowDt.Day >= Convert.ToInt32(arrDay[0]) && nowDt.Day <= Convert.ToInt32(arrDay[1]))
                        return true;
                }
                else
                {
                    if (nowDt.Day == Convert.ToInt32(item))
                        return true;
                }
            }

            return false;
        }

        public bool WeeksIntervalFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            int weekInterval = Convert.ToInt32(xmldoc["WeeksInterval"].InnerText);
            // The stored interval is raised by one before use. With WeeksInterval 1 (so 2) and a
            // Monday start, 7 days later gives (7+1-7)/7 % 2 = 0.14, a match, while 14 days later
            // gives 8/7 % 2 = 1.14, no match.
            weekInterval++;
            double matchNum = (Math.Abs((nowDt - startDt).TotalDays) + Convert.ToInt32(startDt.DayOfWeek) - 7) / 7.0 % weekInterval;
            return matchNum < 1;
        }

        public bool DaysIntervalFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            int daysInterval = Convert.ToInt32(xmldoc["DaysInterval"].InnerText);
            // Matches when the days since the start are within one day of a multiple of the
            // interval. With interval 3, 6.5 days gives 0.5, a match, and 7 days gives 1, no
            // match; an interval of 0 yields NaN and so false.
            double matchNum = Math.Abs((nowDt - startDt).TotalDays) % daysInterval;

            return matchNum < 1;
        }

        public bool MonthsOfYearFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            string month = MonthToName(nowDt.Month);

            XmlElement ele = xmldoc["MonthsOfYear"][month];
            // Matches only when the current month's child element exists and its text converts to
            // true; text that Convert.ToBoolean cannot read throws instead.
            if (!(ele == null || !Convert.ToBoolean(ele.InnerText)))
                return true;

            return false;
        }

        public bool DaysOfWeekFunction(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.LoadXml(xml);

            string dayOfWeek = DayOfWeekToName(Convert.ToInt32(nowDt.DayOfWeek));

            XmlElement ele = xmldoc["DaysOfWeek"][dayOfWeek];
            // Same rule as the month check, keyed by the weekday name.
            if (!(ele == null || !Convert.ToBoolean(ele.InnerText)))
                return true;

            return false;
        }

        private string WhichWeekToName(int weekOfMonth)
        {
            string retWeek = "LastWeek";

            switch (weekOfMonth)
            {
                case 1: retWeek = "FirstWeek"; break;
                case 2: retWeek = "SecondWeek"; break;
                case 3: retWeek = "ThreeWeek"; break;
                case 4: retWeek = "FourtWeek"; break;
            }

            return retWeek;
        }

        private string MonthToName(int month)
        {
            // Month 12, and any number outside 1 to 11, gives December.
            string retMonth = "December";

            switch (month)
            {
                case 1: retMonth = "January"; break;
                case 2: retMonth = "February"; break;
                case 3: retMonth = "March"; break;
                case 4: retMonth = "April"; break;
                case 5: retMonth = "May"; break;
                case 6: retMonth = "June"; break;
                case 7: retMonth = "July"; break;
                case 8: retMonth = "August"; break;
                case 9: retMonth = "September"; break;
                case 10: retMonth = "October"; break;
                case 11: retMonth = "November"; break;
            }

            return retMonth;
        }

        private string DayOfWeekToName(int dayOfWeek)
        {
            // 0 and any unlisted value give Sunday, matching DayOfWeek's numbering where Sunday is
            // 0.
            string retDayOfWeek = "Sunday";

            switch (dayOfWeek)
            {
                case 1: retDayOfWeek = "Monday"; break;
                case 2: retDayOfWeek = "Tuesday"; break;
                case 3: retDayOfWeek = "Wednesday"; break;
                case 4: retDayOfWeek = "Thursday"; break;
                case 5: retDayOfWeek = "Friday"; break;
                case 6: retDayOfWeek = "Saturday"; break;
            }

            return retDayOfWeek;
        }
    }
}
