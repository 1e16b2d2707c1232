using System;
using System.IO;
using System.Web.UI.WebControls;
using Xunit;

namespace MatchData.Tests
{
    public class IndexTests
    {
        /// <summary>
        /// Subclassing gives the test access to ltlEmail and Page_Load. The Literal is assigned by
        /// hand because the page is built directly, not through ASP.NET's page parsing.
        /// </summary>
        private class TestIndex : Index
        {
            public string LoadAddresses()
            {
                ltlEmail = new Literal();
                Page_Load(this, EventArgs.Empty);
                return ltlEmail.Text;
            }
        }

        /// <summary>
        /// The start time is written in round-trip "o" format, so the MatchData column carries it
        /// to the second.
        /// </summary>
        private static string Schedule(DateTime start, string rules)
        {
            return "<ScheduleDefinition><StartDateTime>" + start.ToString("o") + "</StartDateTime>" + rules + "</ScheduleDefinition>";
        }

        [Fact]
        public void PageListsTheDueAddressesOfTheTable()
        {
            // Plays the ASP.NET host, whose application folder holds the Web.config.
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".appVPath", "/");
            DateTime now = DateTime.Now;
            // A fresh folder named by a GUID keeps parallel or repeated runs from sharing a table
            // file.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "EmailInTime.tsv"), new[]
            {
                "Id\tEmail\tMatchData",
                "1\ta&b@example.org\t" + Schedule(now, "<DailyRecurrence><DaysInterval>1</DaysInterval></DailyRecurrence>"),
                "2\t \t" + Schedule(now, ""),
                "3\tnottoday@example.org\t" + Schedule(now.AddDays(-1), "<DailyRecurrence><DaysInterval>2</DaysInterval></DailyRecurrence>"),
                "4\tunknown@example.org\t" + Schedule(now, "<Unknown>1</Unknown>"),
                "5\tmalformed@example.org\t<oops",
                "6\tc@example.org\t" + Schedule(now, "<EndDate>" + now.ToString("o") + "</EndDate>"),
            });

            var listener = SqlServerStub.Program.Start(14331, folder);
            try
            {
                // Only rows 1 and 6 are expected. Row 1 recurs every day from now, and row 6 ends
                // today. Row 2's address is blank, row 3 started yesterday with a two-day
                // interval, row 4 has an unknown rule, and row 5 is not XML. The "&" comes back as
                // "&amp;".
                Assert.Equal("a&amp;b@example.org;c@example.org", new TestIndex().LoadAddresses());
            }
            finally
            {
                listener.Stop();
                Directory.Delete(folder, true);
            }
        }
    }
}
