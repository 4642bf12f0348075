/*
 * Reads the package rows for one inventory lookup by token and code from
 * dsZeusPackageInventoryInfo and maps each row to a ZeusPackage. The type parameter decides which
 * of two quantity/location column pairs fills Quantity and LocationCode. The lang value sets the
 * thread culture, which shapes the date and number text. Every outcome returns HTTP 200 with JSON;
 * exceptions set ErrorCode 1 and the message, and rows mapped before a failure stay in Result.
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
    public class PackageInventoryInfoController : ApiController
    {
        // GET api/<controller>
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token, [FromUri] string code, [FromUri] string type = "")
        {
            WebResult res = new WebResult();
            try
            {
                // When lang is null or empty, the server's own culture stays in effect. An unknown
                // culture name makes the CultureInfo constructor throw, and the catch below turns
                // that into ErrorCode 1.
                if ((lang != null) && (lang != ""))
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
                }

                using (SqlConn sc = new SqlConn())
                {
                    sc.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    // EXEC binds the values by position, so the order of @Token and @Code must
                    // match the procedure's parameter list. The values travel as SqlParameter
                    // objects, never as part of the SQL text.
                    string s = "EXEC dsZeusPackageInventoryInfo @Token, @Code";

                    ArrayList p = new ArrayList();
                    p.Add(new SqlParameter("@Token", token));
                    p.Add(new SqlParameter("@Code", code));

                    System.Data.DataTable dt = sc.Execute(s, p.ToArray(), false);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        ZeusPackage t = new ZeusPackage();
                        t.Code = dt.Rows[i]["Code"].ToString();
                        t.ArticleCode = dt.Rows[i]["ArticleCode"].ToString();
                        t.ArticleName = dt.Rows[i]["ArticleName"].ToString();
                        // A NULL expiry date becomes an empty string, as in the other endpoints.
                        if (dt.Rows[i]["Expired"] is DateTime)
                        {
                            // "d" is the short date pattern of the current culture, so de-DE and
                            // en-US callers get the same date written differently.
                            t.Expired = ((DateTime)dt.Rows[i]["Expired"]).ToString("d");
                        }
                        else
                        {
                            t.Expired = dt.Rows[i]["Expired"].ToString();
                        }
                        // type chooses the column pair: "1" reads Quantity1 and Location1, and "2"
                        // reads Quantity2 and Location2. The default "" or any other value sets
                        // neither, so Quantity and LocationCode keep whatever ZeusPackage starts
                        // with.
                        if (type == "1")
                        {
                            // The DBNull check leaves Quantity unset for a NULL instead of failing
                            // the cast. A non-NULL value must still be a decimal. With "N", 1234.5
                            // becomes "1.234,50" under de-DE and "1,234.50" under en-US.
                            if (dt.Rows[i]["Quantity1"] != System.DBNull.Value)
                            {
                                t.Quantity = ((decimal)dt.Rows[i]["Quantity1"]).ToString("N");
                            }
                            t.LocationCode = dt.Rows[i]["Location1"].ToString();
                        }
                        if (type == "2")
                        {
                            if (dt.Rows[i]["Quantity2"] != System.DBNull.Value)
                            {
                                t.Quantity = ((decimal)dt.Rows[i]["Quantity2"]).ToString("N");
                            }
                            t.LocationCode = dt.Rows[i]["Location2"].ToString();
                        }
                        t.UnitCode = dt.Rows[i]["UnitCode"].ToString();
                        t.Notes = dt.Rows[i]["Notes"].ToString();
                        res.Result.Add(t);
                    }
                    // If an exception skips this line, the using block still disposes sc.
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
