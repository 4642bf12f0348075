/*
 * Answers a GET by running dsZeusOpenSupply with a token and returning each row's ID, Code and
 * PartnerName as a ZeusSupply inside a WebResult. No transaction is used. The lang value sets the
 * thread culture and the SQL session language, and every exception becomes ErrorCode 1 with its
 * message, still under status 200.
 */
using System;
using System.Web;
using System.Net;
using System.Web.Http;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Globalization;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Data.SqlClient;

using ZeusLite.Code;

namespace ZeusLite.Controllers.v11
{
    public class OpenSupplyController : ApiController
    {
        /* --------------------------------------------------------------- */
        //
        //  Content-Type: application/json
        //
        // http://server/v11/OpenSupply?page=Start&lang=hu-HU&token=123456789
        /* --------------------------------------------------------------- */
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token)
        {
            WebResult r = new WebResult();

            try
            {
                // A null or empty lang leaves the culture as it is; an invalid name throws into
                // the catch block.
                if (lang != null && lang != "") Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);

                /* SQLCLR */
                using (SqlConn c = new SqlConn())
                {
                    // The same lang picks the SQL language; for example, de-DE gives German and
                    // anything unlisted gives English.
                    c.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    /* SUPPLY_LIST */
                    String s = "EXEC dsZeusOpenSupply @Token";
                    ArrayList pr0 = new ArrayList();

                    pr0.Add(new SqlParameter("@Token", token));

                    // No transaction; an empty table leaves Result empty with no error.
                    DataTable dt = c.Execute(s, pr0.ToArray());

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        ZeusSupply o = new ZeusSupply();
                        // ToString turns a database null into an empty string.
                        o.ID = dt.Rows[i]["ID"].ToString();
                        o.Code = dt.Rows[i]["Code"].ToString();
                        o.PartnerName = dt.Rows[i]["PartnerName"].ToString();

                        r.Result.Add(o);
                    }

                    // Explicit close; the using block's Dispose then finds nothing to close.
                    c.Close();
                }

                /* SUCCESS */
            }
            catch (Exception e)
            {
                r.ErrorCode = 1;
                r.ErrorText = e.Message;
            }

            /* ---------------------------------------------------------------------------- */

            JsonMediaTypeFormatter formatter = new JsonMediaTypeFormatter();

            return Request.CreateResponse(HttpStatusCode.OK, r, formatter);
        }
    }
}
