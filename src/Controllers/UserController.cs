/*
 * Answers a GET by decoding a Base64 password to UTF-8 text and running spZeusUserLogin with it
 * and the login name. Each row comes back as a ZeusUser with ID and Name inside a WebResult. No
 * transaction is used, and lang sets both the thread culture and the SQL session language. Any
 * exception, such as malformed Base64, is caught and reported as ErrorCode 1 with its message,
 * always with status 200.
 */
using System;
using System.Text;
using System.Web;
using System.Net;
using System.Web.Http;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Configuration;
using System.Globalization;
using System.Data;
using System.Collections;
using System.Data.SqlClient;

using ZeusLite.Code;

namespace ZeusLite.Controllers
{
    public class UserController : ApiController
    {
        /* --------------------------------------------------------------- */
        //
        //  Content-Type: application/json
        //
        // http://localhost/zeus/api/User?page=Start&lang=hu-HU&login=user&password=dXNlcg==
        /* --------------------------------------------------------------- */
        public HttpResponseMessage Get([FromUri] string page, [FromUri] string lang, [FromUri] string login, [FromUri] string password)
        {
            WebResult r = new WebResult();

            try
            {
                if (lang != null && lang != "") Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);

                /* PASSWORD_DECODE */
                Byte[] b = Convert.FromBase64String(password);
                // The bytes come from the Base64 decode just above, which throws on malformed or
                // null input before any database work. Decoding as UTF-8 keeps non-ASCII
                // characters.
                String sPassword = Encoding.UTF8.GetString(b);


                /* SQLCLR */
                using (SqlConn c = new SqlConn())
                {
                    c.Open(ConfigurationManager.ConnectionStrings["Database"].ConnectionString, lang);

                    /* USER_LOGIN */
                    String s = "EXEC spZeusUserLogin @Login, @Password";
                    ArrayList pr0 = new ArrayList();

                    pr0.Add(new SqlParameter("@Login", login));
                    pr0.Add(new SqlParameter("@Password", sPassword));

                    // No matching row leaves Result empty and ErrorCode untouched by this code.
                    DataTable dt0 = c.Execute(s, pr0.ToArray());

                    for (int i = 0; i < dt0.Rows.Count; i++)
                    {
                        ZeusUser o = new ZeusUser();
                        // Only ID and Name are read from each row; other columns are ignored.
                        o.ID = dt0.Rows[i]["ID"].ToString();
                        o.Name = dt0.Rows[i]["Name"].ToString();

                        r.Result.Add(o);
                    }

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
