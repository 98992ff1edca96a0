// Stand-in of the company server: an ASP.NET Core app that answers every ProductionOrderApp/* and
// PurchaseOrderApp/* endpoint the client calls, from the state in Store. Each request carries the
// token t (user and password, AES-encrypted, base64); one that can't be read or names no user is
// answered MessageType 3.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public delegate object Handler(Request request);

    public static class ServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        // The same constants as the client's Security.AES.
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Evv1tr0-PO-Cl13nt-T0k3n-K3y-256!");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("Evv1tr0-PO-IV-16");

        public static void Main(string[] args)
        {
            WebApplication app = Build(args, DefaultUrl);
            app.Run();
        }

        /// <summary>Starts a server with fresh state on a free loopback port; its address ends with a slash.</summary>
        public static WebApplication Start(out string address)
        {
            WebApplication app = Build(new string[0], "http://127.0.0.1:0");
            app.StartAsync().GetAwaiter().GetResult();
            address = app.Urls.First() + "/";
            return app;
        }

        private static WebApplication Build(string[] args, string url)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
                builder.WebHost.UseUrls(url);
            WebApplication app = builder.Build();
            Store store = Store.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            var handlers = new Dictionary<string, Handler>(StringComparer.OrdinalIgnoreCase);
            Session.Register(handlers);
            PurchaseOrders.Register(handlers);
            ProductionOrders.Register(handlers);
            Transfers.Register(handlers);
            Inventory.Register(handlers);
            app.MapPost("/{area}/{name}", async (HttpContext http, string area, string name) =>
            {
                Request request = await Request.Read(http, store);
                object answer;
                lock (store)
                {
                    if (!handlers.TryGetValue(area + "/" + name, out Handler handler))
                        answer = Reply.Fail("Operación no encontrada: " + name, 3);
                    else if (request.User == null && !name.Equals("Login", StringComparison.OrdinalIgnoreCase))
                        answer = Reply.Fail("Sesión no válida: usuario o contraseña incorrectos.", 3);
                    else
                        answer = handler(request);
                }
                return Results.Text(JsonConvert.SerializeObject(answer), "application/json", Encoding.UTF8);
            });
            return app;
        }

        /// <summary>The user that the token names, or null when it can't be read or the password differs.</summary>
        internal static User FindUser(Store store, string token)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Key;
                    string plain = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(token ?? ""), IV));
                    int bar = plain.IndexOf('|');
                    return store.Users.FirstOrDefault(u => bar > 0 && u.Username == plain.Substring(0, bar) && u.Password == plain.Substring(bar + 1));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>A request's fields, from a form or a JSON body alike, and the user its token names.</summary>
    public class Request
    {
        private JObject fields;

        public Store Store { get; private set; }
        public User User { get; private set; }
        public DateTime Now => DateTime.Now;

        public static async System.Threading.Tasks.Task<Request> Read(HttpContext http, Store store)
        {
            var request = new Request { Store = store, fields = new JObject() };
            if (http.Request.HasFormContentType)
            {
                foreach (var field in await http.Request.ReadFormAsync())
                    request.fields[field.Key] = field.Value.ToString();
            }
            else
            {
                string body = await new StreamReader(http.Request.Body).ReadToEndAsync();
                if (body.TrimStart().StartsWith("{"))
                    request.fields = JObject.Parse(body);
            }
            request.User = ServerApp.FindUser(store, request["t"]);
            return request;
        }

        public string this[string key] => fields[key]?.ToString() ?? "";

        public long Long(string key) => long.TryParse(this[key].Trim(), out long value) ? value : 0;

        public decimal Decimal(string key) => Parse.Decimal(this[key]);

        public bool Bool(string key) => bool.TryParse(this[key].Trim(), out bool value) && value;

        public DateTime Date(string key) => Parse.Date(this[key]) ?? DateTime.Today;

        /// <summary>A field that carries JSON text (the json… fields), parsed.</summary>
        public JToken Json(string key) => string.IsNullOrWhiteSpace(this[key]) ? new JArray() : JToken.Parse(this[key]);
    }

    public static class Parse
    {
        public static decimal Decimal(string text)
        {
            text = (text ?? "").Trim();
            if (text.Contains(',') && !text.Contains('.'))
                text = text.Replace(',', '.');
            return decimal.TryParse(text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal value) ? value : 0;
        }

        /// <summary>A date in ISO form or as the client's culture writes it; null when empty or unreadable.</summary>
        public static DateTime? Date(string text)
        {
            if (DateTime.TryParseExact(text, new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" }, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime value)
                || DateTime.TryParse(text, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out value)
                || DateTime.TryParse(text, new System.Globalization.CultureInfo("es-MX"), System.Globalization.DateTimeStyles.None, out value))
                return value;
            return null;
        }
    }

    /// <summary>The answer shapes: the envelope, paged lists and files.</summary>
    public static class Reply
    {
        public static JObject Ok(object payload = null, string message = "") => Envelope(1, message, payload);

        public static JObject Fail(string message, int type = 2, object payload = null) => Envelope(type, message, payload);

        private static JObject Envelope(int type, string message, object payload)
        {
            JObject answer = payload == null ? new JObject() : JObject.FromObject(payload);
            answer["MessageType"] = type;
            answer["Message"] = message;
            return answer;
        }

        /// <summary>One page of rows under key, with the paging keys the lists read.</summary>
        public static JObject Paged<T>(string key, IList<T> rows, Request request, object extra = null)
        {
            int size = Math.Max(1, (int)request.Long("pageSize"));
            int totalPages = (rows.Count + size - 1) / size;
            int page = Math.Min(Math.Max(1, (int)request.Long("page")), Math.Max(1, totalPages));
            var shown = rows.Skip((page - 1) * size).Take(size).ToList();
            JObject answer = Ok(extra);
            answer[key] = JArray.FromObject(shown);
            answer["totalPages"] = totalPages;
            answer["page"] = page;
            answer["rowNumberStart"] = shown.Count == 0 ? 0 : (page - 1) * size + 1;
            answer["rowNumberEnd"] = (page - 1) * size + shown.Count;
            answer["totalRecords"] = rows.Count;
            return answer;
        }

        /// <summary>A file as the client reads it: FileStream, a JSON array of byte values.</summary>
        public static JObject File(byte[] bytes) => Ok(new { FileStream = bytes.Select(b => (int)b).ToArray() });

        /// <summary>A spreadsheet: tab-separated text of the rows a list shows.</summary>
        public static JObject Sheet(IEnumerable<string> header, IEnumerable<IEnumerable<object>> rows)
        {
            var text = new StringBuilder();
            foreach (var row in new[] { header.Cast<object>() }.Concat(rows))
                text.Append(string.Join("\t", row.Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)))).Append("\r\n");
            return File(Encoding.UTF8.GetBytes(text.ToString()));
        }
    }
}
