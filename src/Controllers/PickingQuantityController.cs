/*
 * Changes the quantity on one picking line by passing the token, item id and new quantity to
 * spZeusPickingQuantity. No data is returned. The reply only reports success, or ErrorCode 1 with
 * the exception message, in a 200 JSON body.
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
    public class PickingQuantityController : ApiController
    {
        // GET api/<controller>
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token, [FromUri] string itemid, [FromUri] string quantity)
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

                    string s = "EXEC spZeusPickingQuantity @Token, @ItemID, @Quantity";

                    ArrayList p = new ArrayList();
                    p.Add(new SqlParameter("@Token", token));
                    p.Add(new SqlParameter("@ItemID", itemid));
                    // quantity is sent as the raw request text. This code does no culture-based
                    // parsing, so for example "3,5" reaches the procedure unchanged.
                    p.Add(new SqlParameter("@Quantity", quantity));

                    // The returned table is ignored, so any rows the procedure yields never reach
                    // the client.
                    sc.Execute(s, p.ToArray(), true);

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
