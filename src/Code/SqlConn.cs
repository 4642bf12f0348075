/*
 * Holds one SqlConnection that is opened with a culture code, runs parameterized commands into
 * DataTables, and is then closed. Dispose calls Close, so a using block closes the connection even
 * when a query throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ZeusLite.Code
{
    public class SqlConn : IDisposable
    {
        /// <summary>
        /// Null until Open succeeds and null again after Close, so both calls can be repeated
        /// without harm.
        /// </summary>
        private SqlConnection conn;


        public SqlConn() { }


        /// <summary>
        /// Case-insensitive: "en-GB" gives British, and unknown codes like "fr-FR" fall to English.
        /// A null lang throws in ToLower, and the catch also turns that into English.
        /// </summary>
        private String SqlLanguage(String lang)
        {
            String l;
            try
            {
                l = lang.ToLower();

                switch (l)
                {
                    case "hu-hu": l = "Hungarian"; break;
                    case "de-de": l = "German"; break;
                    case "en-uk": case "en-gb": l = "British"; break;
                    case "en-us": default: l = "English"; break;
                }
            }
            catch
            {
                l = "English";
            }

            return l;
        }


        public void Open(String connectionString, String lang)
        {
            // Later calls while the connection is open are ignored, whatever connection string or
            // language they pass.
            if (this.conn == null)
            {
                SqlConnection c = new SqlConnection(connectionString + ";Current Language=" + SqlLanguage(lang));
                c.Open();
                this.conn = c;
            }
        }

        public void Close()
        {
            if (this.conn != null)
            {
                this.conn.Close();
                this.conn = null;
            }
        }


        /// <summary>
        /// Needs an open connection. With transaction true, it commits after filling the table, or
        /// rolls back on error and rethrows the original exception.
        /// </summary>
        public DataTable Execute(String sqltext, Array parameters, Boolean transaction = false)
        {
            DataTable dt = new DataTable();

            using (SqlCommand cmd = new SqlCommand(sqltext, this.conn))
            {
                if (transaction) cmd.Transaction = cmd.Connection.BeginTransaction();

                try
                {

                    cmd.Parameters.AddRange(parameters);

                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(dt);
                    }

                    if (transaction) cmd.Transaction.Commit();

                    return dt;
                }
                catch (Exception e)
                {
                    try
                    {
                        if (transaction) cmd.Transaction.Rollback();
                    }
                    catch { }

                    throw e;
                }
            }
        }


        public void Dispose()
        {
            this.Close();
        }
    }
}
