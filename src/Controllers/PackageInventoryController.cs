/*
 * Answers a GET by running spZeusInventoryAdd with token, package code, location, quantity and
 * type, and returns the rows it yields as ZeusPackage objects in a WebResult. The call goes
 * through SqlConn.Execute with a transaction. The procedure's work is committed only after its
 * result table has been read, and it is rolled back if the read fails. The lang value sets both
 * the thread culture used for formatting and the SQL session language. Every exception becomes
 * ErrorCode 1 with its message.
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

namespace ZeusLite.Controllers
{
    public class PackageInventoryController : ApiController
    {
        /* --------------------------------------------------------------- */
        //
        //  Content-Type: application/json
        //
        // http://localhost/zeus/api/PackageInventory?page=Inventory&lang=hu-HU&token=123456789&code=Z5&location=LO-01&quantity=8&type=3
        /* --------------------------------------------------------------- */
        public HttpResponseMessage Get(
            [FromUri] string page,
            [FromUri] string lang,
            [FromUri] string token,
            [FromUri] string code,
            [FromUri] string location,
            [FromUri] string quantity,
            [FromUri] string type)
        {
            WebResult r = new WebResult();

            try
            {
                // Must run before the loop below, because the "d" and "N" formats read the current
                // culture; an unknown name throws into the catch block.
                if (lang != null && lang != "") Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
                
                /* SQLCLR */
                using (SqlConn c = new SqlConn())
                {
                    c.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    /* PACKAGE_LIST */
                    String s = "EXEC spZeusInventoryAdd @Token, @Code, @Location, @Quantity, @Type";
                    ArrayList pr0 = new ArrayList();

                    pr0.Add(new SqlParameter("@Token", token));
                    pr0.Add(new SqlParameter("@Code", code));
                    pr0.Add(new SqlParameter("@Location", location));
                    // Quantity and type go to the server as strings, so their numeric conversion
                    // happens there.
                    pr0.Add(new SqlParameter("@Quantity", quantity));
                    pr0.Add(new SqlParameter("@Type", type));

                    // A failure here rolls the transaction back and reaches the catch block before
                    // any row is added.
                    DataTable dt = c.Execute(s, pr0.ToArray(), true);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        ZeusPackage o = new ZeusPackage();
                        o.Code = dt.Rows[i]["Code"].ToString();
                        o.ArticleCode = dt.Rows[i]["ArticleCode"].ToString();
                        o.ArticleName = dt.Rows[i]["ArticleName"].ToString();
                        // A null expiry becomes an empty string; dates follow the culture's short
                        // date pattern.
                        if (dt.Rows[i]["Expired"] is DateTime) o.Expired = ((DateTime)dt.Rows[i]["Expired"]).ToString("d"); else o.Expired = dt.Rows[i]["Expired"].ToString();
                        // For example, 8 becomes "8.00" under en-US; a null Quantity makes the
                        // cast throw.
                        o.Quantity = ((decimal)dt.Rows[i]["Quantity"]).ToString("N");
                        o.LocationCode = dt.Rows[i]["LocationCode"].ToString();
                        o.UnitCode = dt.Rows[i]["UnitCode"].ToString();                        
                        o.Notes = dt.Rows[i]["Notes"].ToString();

                        r.Result.Add(o);
                    }

                    // Closing here makes the Dispose at the end of the using block a no-op.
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
