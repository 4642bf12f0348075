/*
 * Books an ad-hoc pick through spZeusPickingAdHoc, from a picking identifier, package code and
 * quantity, and returns the package rows the procedure yields as ZeusPackage objects. Missing
 * picking and quantity values are replaced with "0" before the call. The code has no default.
 * Every value goes to the database as text, and the reply is always HTTP 200 JSON, with ErrorCode
 * 1 on any exception.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Web.Http;
using System.Configuration;
using ZeusLite.Code;

namespace ZeusLite.Controllers
{
    public class PickingAdHocController : ApiController
    {
        // GET api/<controller>
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token, [FromUri] string picking, [FromUri] string code, [FromUri] string quantity)
        {
            WebResult res = new WebResult();
            try
            {
                if ((lang != null) && (lang != ""))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
                }

                // A missing or empty picking becomes "0", so the procedure always receives a value
                // for @PickingID. For example, a request without picking sends "0".
                if ((picking == null) || (picking == ""))
                {
                   picking = "0";
                }
                // A missing or empty quantity becomes "0" in the same way. Otherwise the text is
                // sent unparsed.
                if ((quantity == null) || (quantity == ""))
                {
                    quantity = "0";
                }

                using (SqlConn sc = new SqlConn())
                {
                    sc.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    // The order @Token, @PickingID, @Code, @Quantity must match the procedure's
                    // parameter order, because EXEC binds the values by position.
                    string s = "EXEC spZeusPickingAdHoc @Token, @PickingID, @Code, @Quantity";

                    ArrayList p = new ArrayList();
                    p.Add(new SqlParameter("@Token", token));
                    p.Add(new SqlParameter("@PickingID", picking));
                    p.Add(new SqlParameter("@Code", code));
                    p.Add(new SqlParameter("@Quantity", quantity));

                    System.Data.DataTable dt = sc.Execute(s, p.ToArray(), true);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        ZeusPackage t = new ZeusPackage();
                        t.Code = dt.Rows[i]["Code"].ToString();
                        t.ArticleCode = dt.Rows[i]["ArticleCode"].ToString();
                        t.ArticleName = dt.Rows[i]["ArticleName"].ToString();
                        // A DateTime becomes the short date of the current culture. Any other
                        // value is written with ToString(), which gives an empty string for
                        // DBNull.
                        if (dt.Rows[i]["Expired"] is DateTime)
                        {
                            t.Expired = ((DateTime)dt.Rows[i]["Expired"]).ToString("d");
                        }
                        else
                        {
                            t.Expired = dt.Rows[i]["Expired"].ToString();
                        }
                        // A NULL Quantity throws here, and the request then reports ErrorCode 1
                        // with any earlier rows still in Result.
                        t.Quantity = ((decimal)dt.Rows[i]["Quantity"]).ToString("N");
                        t.LocationCode = dt.Rows[i]["LocationCode"].ToString();
                        t.UnitCode = dt.Rows[i]["UnitCode"].ToString();
                        t.Notes = dt.Rows[i]["Notes"].ToString();
                        res.Result.Add(t);
                    }

                    sc.Close();
                }
            }
            catch (Exception ex)
            {
                res.ErrorCode = 1;
                res.ErrorText = ex.Message;
            }

            var jsonFormatter = new JsonMediaTypeFormatter();
            return Request.CreateResponse(HttpStatusCode.OK, res, jsonFormatter);
        }

    }
}
