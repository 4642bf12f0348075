/*
 * Lists the packages that dsZeusPackageUnstored returns for a token and maps each row to a
 * ZeusPackage. Rows are copied in the order the procedure returns them. Dates use the short date
 * pattern and quantities the "N" format of the culture set from lang. Any exception gives a 200
 * reply with ErrorCode 1 and its message.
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
    public class PackageUnstoredController : ApiController
    {
        // GET api/<controller>
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token)
        {
            WebResult res = new WebResult();
            try
            {
                // When lang is null or empty, the server culture is kept. An unrecognised name
                // throws, and the catch handles it.
                if ((lang != null) && (lang != ""))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
                }

                using (SqlConn sc = new SqlConn())
                {
                    sc.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    // The token is the only input, so the procedure alone decides which packages
                    // count as unstored.
                    string s = "EXEC dsZeusPackageUnstored @Token";

                    ArrayList p = new ArrayList();
                    p.Add(new SqlParameter("@Token", token));

                    System.Data.DataTable dt = sc.Execute(s, p.ToArray(), false);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        ZeusPackage t = new ZeusPackage();
                        t.Code = dt.Rows[i]["Code"].ToString();
                        t.ArticleCode = dt.Rows[i]["ArticleCode"].ToString();
                        t.ArticleName = dt.Rows[i]["ArticleName"].ToString();
                        if (dt.Rows[i]["Expired"] is DateTime)
                        {
                            t.Expired = ((DateTime)dt.Rows[i]["Expired"]).ToString("d");
                        }
                        else
                        {
                            t.Expired = dt.Rows[i]["Expired"].ToString();
                        }
                        // The cast requires a non-NULL decimal. A NULL ends the loop through the
                        // catch, leaving earlier rows in Result.
                        t.Quantity = ((decimal)dt.Rows[i]["Quantity"]).ToString("N");
                        t.LocationCode = dt.Rows[i]["LocationCode"].ToString();
                        t.UnitCode = dt.Rows[i]["UnitCode"].ToString();
                        t.Notes = dt.Rows[i]["Notes"].ToString();
                        res.Result.Add(t);
                    }
                    // If an exception skips this line, disposal through using still runs.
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
