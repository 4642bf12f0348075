/*
 * Closes one picking list by passing the token and id to spZeusPickingClose. Nothing from the call
 * is mapped into the reply. The client only learns success or failure from ErrorCode and ErrorText
 * in a 200 JSON body.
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
    public class PickingCloseController : ApiController
    {
        // GET api/<controller>
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string token, [FromUri] string id)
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

                    // id is sent as the raw text from the request. Any conversion is left to the
                    // database.
                    string s = "EXEC spZeusPickingClose @Token, @ID";

                    ArrayList p = new ArrayList();
                    p.Add(new SqlParameter("@Token", token));
                    p.Add(new SqlParameter("@ID", id));

                    // The returned table is discarded, so Result stays as WebResult constructs it.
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
