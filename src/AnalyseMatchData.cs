/*
 * Collects the e-mail addresses of EmailInTime rows whose MatchData XML schedule matches the
 * current moment, and joins them with semicolons. For each row, the shared MatchWithMatchData
 * instance is seeded with the schedule's start time and one fixed now. Each top-level schedule
 * element is then dispatched by reflection to the public method named after it plus Function.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml;
using System.Configuration;

namespace MatchData
{
    public class AnalyseMatchData
    {
        private readonly string connectionStr;
        private readonly string matchDataSqlStr;

        private MatchWithMatchData matchFunction;
        private Type matchType;

        private XmlDocument xmldoc;

        private DateTime nowDt;

        public AnalyseMatchData()
        {
            
            connectionStr = ConfigurationManager.ConnectionStrings["MatchData"].ConnectionString;
            matchDataSqlStr = "SELECT [Id],[Email],[MatchData]FROM [MatchData].[dbo].[EmailInTime]";

            matchFunction = new MatchWithMatchData();
            matchType = matchFunction.GetType();

            xmldoc = new XmlDocument();
        }

        public string GetMailAddressByMatchData()
        {
            StringBuilder sbEmail = new StringBuilder();
            // Captured once so every row is judged against the same instant.
            nowDt = DateTime.Now;

            using (SqlDataReader sdr = SqlHelper.ExecuteReader(connectionStr, CommandType.Text, matchDataSqlStr))
            {
                while (sdr.Read())
                {
                    string matchData = sdr.GetString(sdr.GetOrdinal("MatchData"));
                    if (IsMatchWithMatchData(matchData, nowDt))
                    {
                        string email = sdr.GetString(sdr.GetOrdinal("Email"));
                        // Blank addresses are skipped, and each kept one gets a leading separator,
                        // so addresses a and b build ";a;b".
                        sbEmail.Append(string.IsNullOrWhiteSpace(email) ? string.Empty : ";" + email);
                    }
                }
            }

            // Drops the first separator so ";a;b" becomes "a;b"; with no matches the result is an
            // empty string.
            return sbEmail.Length > 0 ? sbEmail.Remove(0, 1).ToString() : string.Empty;
        }

        private bool IsMatchWithMatchData(string matchData, DateTime nowDt)
        {
            bool isMatch = true;

            try
            {
                xmldoc.LoadXml(matchData);
                XmlNodeList xmlNodeList = xmldoc.SelectSingleNode("ScheduleDefinition").ChildNodes;

                DateTime startDt = Convert.ToDateTime(xmlNodeList[0].InnerText).ToLocalTime();

                matchFunction.InitData(startDt, nowDt);

                foreach (XmlNode item in xmlNodeList)
                {
                    // An element with no matching method leaves mi null. That exception, like any
                    // parse or invocation failure, lands in the catch and excludes the row.
                    MethodInfo mi = matchType.GetMethod(item.Name + "Function", BindingFlags.Instance | BindingFlags.Public);

                    object ret = mi.Invoke(matchFunction, new object[] { item.OuterXml });

                    // Results are ANDed, and the first false stops any later element from being
                    // evaluated.
                    if (isMatch)
                        isMatch &= Convert.ToBoolean(ret);
                    else
                        break;
                }

                return isMatch;
            }
            catch
            {
                return false;
            }
        }
    }
}
