/*
 * Each page load evaluates all stored schedules and shows the matching addresses,
 * semicolon-separated and HTML-encoded, in the ltlEmail literal.
 */
using System;
using System.Web;

namespace MatchData
{
    public class Index : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Literal ltlEmail;

        protected void Page_Load(object sender, EventArgs e)
        {
            AnalyseMatchData amd = new AnalyseMatchData();
            ltlEmail.Text = HttpUtility.HtmlEncode(amd.GetMailAddressByMatchData());
        }
    }
}
