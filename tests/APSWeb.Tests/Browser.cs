using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;

namespace APSWeb.Tests
{
    /// <summary>
    /// Talks to the running site as a browser does: keeps cookies, follows no redirect by itself,
    /// and posts a page back with its hidden fields.
    /// </summary>
    public class Browser
    {
        public const string Site = "http://127.0.0.1:8080/";
        public const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=aps;User ID=aps;Password=aps;Encrypt=false";

        private readonly HttpClient _client;

        public CookieContainer Cookies { get; } = new CookieContainer();
        public HttpResponseMessage Response { get; private set; }
        public string Html { get; private set; }

        public Browser()
        {
            _client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false });
        }

        /// <summary>Location of the last redirect, relative to the site.</summary>
        public string Location
        {
            get { return Response.Headers.Location == null ? null : HttpUtility.UrlDecode(Response.Headers.Location.ToString()); }
        }

        public bool SignedIn
        {
            get { return Cookies.GetCookies(new Uri(Site))[".ASPXAUTH"] != null; }
        }

        public Browser Get(string url)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, Site + url));
        }

        /// <summary>Posts the last page back with its hidden fields, the given fields and the event target.</summary>
        public Browser PostBack(string url, Dictionary<string, string> fields, string eventTarget = "")
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(Html, "<input[^>]*type=\"hidden\"[^>]*>"))
            {
                string name = Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                form[name] = HttpUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            form["__EVENTTARGET"] = eventTarget;
            form["__EVENTARGUMENT"] = string.Empty;
            foreach (KeyValuePair<string, string> field in fields)
            {
                form[field.Key] = field.Value;
            }

            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Site + url);
            request.Content = new FormUrlEncodedContent(form);
            return Send(request);
        }

        /// <summary>Signs in through Login.aspx.</summary>
        public Browser LogIn(string login, string password)
        {
            Get("Login.aspx");
            return PostBack("Login.aspx", new Dictionary<string, string> { { "tbLoginName", login }, { "tbPassword", password } }, "loginBtn");
        }

        private Browser Send(HttpRequestMessage request)
        {
            Response = _client.SendAsync(request).Result;
            Html = Response.Content.ReadAsStringAsync().Result;
            return this;
        }

        /// <summary>Runs SQL against the panel's database (through the SQL Server stand-in).</summary>
        public static object Sql(string sql, params object[] values)
        {
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Runs an insert and returns the id of the new row.</summary>
        public static int Insert(string sql, params object[] values)
        {
            return Convert.ToInt32(Sql(sql + "; select SCOPE_IDENTITY()", values));
        }
    }
}
