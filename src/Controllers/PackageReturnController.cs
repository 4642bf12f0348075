/*
 * Sends a customer return to spZeusPackageReturn with the token, return type, package code and
 * quantity, then maps any rows it returns to ZeusPackage objects. Every input is passed through as
 * the raw query-string text, and this code parses none of it. Culture from lang affects only how
 * dates and quantities in the reply are written. Errors come back in a 200 reply with ErrorCode 1.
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
    public class PackageReturnController : ApiController
    {
        // GET api/<controller>
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token, [FromUri] string type, [FromUri] string code, [FromUri] string quantity)
        {
            WebResult res = new WebResult();
            try
            {
                if ((lang != null) && (lang != ""))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
                }

                using (SqlConn sc = new SqlConn())
                {
                    sc.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    // The four values are bound by position, so their order here must match the
                    // procedure's parameters.
                    string s = "EXEC spZeusPackageReturn @Token, @Type, @Code, @Quantity";

                    ArrayList p = new ArrayList();
                    p.Add(new SqlParameter("@Token", token));
                    p.Add(new SqlParameter("@Type", type));
                    p.Add(new SqlParameter("@Code", code));
                    p.Add(new SqlParameter("@Quantity", quantity));

                    // quantity goes out exactly as typed, for example "2,5" or "2.5". This code
                    // applies no culture-based parsing, so any conversion happens on the database
                    // side.
                    System.Data.DataTable dt = sc.Execute(s, p.ToArray(), true);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        ZeusPackage t = new ZeusPackage();
                        t.Code = dt.Rows[i]["Code"].ToString();
                        t.ArticleCode = dt.Rows[i]["ArticleCode"].ToString();
                        t.ArticleName = dt.Rows[i]["ArticleName"].ToString();
                        // A DateTime becomes the culture's short date. DBNull.ToString() gives an
                        // empty string.
                        if (dt.Rows[i]["Expired"] is DateTime)
                        {
                            t.Expired = ((DateTime)dt.Rows[i]["Expired"]).ToString("d");
                        }
                        else
                        {
                            t.Expired = dt.Rows[i]["Expired"].ToString();
                        }
                        // There is no DBNull check here. A NULL Quantity throws
                        // InvalidCastException, the catch sets ErrorCode 1, and rows already added
                        // stay in Result.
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
