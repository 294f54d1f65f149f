// Stand-in for the game's score server (http://scores.example/coord/index.php) and ad server
// (http://ads.example/ads/): a small local program, not the real servers. Requests reach it as proxy
// requests (absolute URIs); it routes by path only and ignores the host.
// Command line: dotnet run --project stubs/Server -- <port> <dataFile>   (runs until killed)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class StandInServer
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]).WaitForShutdown();
    }

    // Binds http://127.0.0.1:port, starts and returns the running app (StopAsync/DisposeAsync to end it).
    public static WebApplication Start(int port, string dataFile, string adsFolder = null)
    {
        adsFolder = adsFolder ?? Path.Combine(AppContext.BaseDirectory, "ads");
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        WebApplication app = builder.Build();
        Scores scores = new Scores(dataFile);
        FileExtensionContentTypeProvider types = new FileExtensionContentTypeProvider();
        app.Run(ctx =>
        {
            string path = ctx.Request.Path.Value ?? "";
            if (path.StartsWith("/ads/"))
            {
                string file = Path.Combine(adsFolder, path.Substring(5));
                if (path.Contains("..") || !File.Exists(file))
                {
                    ctx.Response.StatusCode = 404;
                    return Task.CompletedTask;
                }
                string type;
                ctx.Response.ContentType = types.TryGetContentType(file, out type) ? type : "application/octet-stream";
                return ctx.Response.SendFileAsync(file);
            }
            ctx.Response.ContentType = "text/plain";
            return ctx.Response.WriteAsync(path == "/coord/index.php" ? scores.Answer(ctx.Request.QueryString.Value ?? "") : "");
        });
        app.Start();
        return app;
    }

    // Data file: one entry per line, "utcTicks|name|score", score as sent (with the game's 100 offset).
    class Scores
    {
        struct Entry { public DateTime time; public string name; public int score; }

        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        readonly string file;
        readonly object gate = new object();
        readonly ConcurrentDictionary<string, string> issued = new ConcurrentDictionary<string, string>();

        public Scores(string _file) { file = _file; }

        public string Answer(string _query)
        {
            string id = null, data = "";
            foreach (string part in _query.TrimStart('?').Split('&'))
            {
                // Unescaped without turning '+' into a space: the token is Base64.
                string value = Uri.UnescapeDataString(part.Substring(part.IndexOf('=') + 1));
                if (part.StartsWith("data=")) data = value;
                else if (part.StartsWith("t=")) id = value;
            }
            if (data == "get") return Get();
            if (data == "min")
            {
                List<Entry> top = Top(Load(), e => true);
                return top.Count < 10 ? "0" : top[9].score.ToString();
            }
            if (data == "tim")
            {
                string newId = RandomNumberGenerator.GetString(chars, 8);
                string token = RandomNumberGenerator.GetString(chars, 16);
                issued[newId] = token;
                return token + "|t=" + newId;
            }
            if (data.StartsWith("set"))
            {
                // set<encoded token>|name|score; accepted once per issued query id (the token is not decoded).
                string[] a = data.Substring(3).Split('|');
                int score;
                string token;
                if (a.Length != 3 || a[0].Length == 0 || id == null || !int.TryParse(a[2], out score) || !issued.TryRemove(id, out token))
                    return "ERROR";
                lock (gate) File.AppendAllText(file, DateTime.UtcNow.Ticks + "|" + a[1].Replace("\n", " ") + "|" + score + "\n");
                return "OK";
            }
            return "";
        }

        string Get()
        {
            DateTime today = DateTime.UtcNow.Date;
            DateTime lastMonth = today.AddDays(-today.Day);
            List<Entry> all = Load();
            Func<DateTime, int> week = d => ISOWeek.GetYear(d) * 100 + ISOWeek.GetWeekOfYear(d);
            Func<DateTime, int> month = d => d.Year * 100 + d.Month;
            return string.Join("|||",
                List(all, e => e.time.Date == today),
                List(all, e => week(e.time) == week(today)),
                List(all, e => month(e.time) == month(today)),
                List(all, e => true),
                Best(all, e => e.time.Date == today.AddDays(-1)) + "||" +
                Best(all, e => week(e.time) == week(today.AddDays(-7))) + "||" +
                Best(all, e => month(e.time) == month(lastMonth)));
        }

        static List<Entry> Top(List<Entry> _all, Func<Entry, bool> _when)
        {
            return _all.Where(_when).OrderByDescending(e => e.score).Take(10).ToList();
        }

        // Ten entries, best first, padded like HighScore.defaultScores (noname|9 ... noname|0).
        static string List(List<Entry> _all, Func<Entry, bool> _when)
        {
            List<string> list = Top(_all, _when).Select(e => e.name + "|" + e.score).ToList();
            for (int i = list.Count; i < 10; i++)
                list.Add("noname|" + (9 - i));
            return string.Join("||", list);
        }

        static string Best(List<Entry> _all, Func<Entry, bool> _when)
        {
            List<Entry> top = Top(_all, _when);
            return top.Count > 0 ? top[0].name + "|" + top[0].score : "-|0";
        }

        List<Entry> Load()
        {
            string[] lines;
            lock (gate) lines = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            List<Entry> all = new List<Entry>();
            foreach (string line in lines)
            {
                string[] a = line.Split('|');
                long ticks;
                int score;
                if (a.Length == 3 && long.TryParse(a[0], out ticks) && int.TryParse(a[2], out score))
                    all.Add(new Entry { time = new DateTime(ticks, DateTimeKind.Utc), name = a[1], score = score });
            }
            return all;
        }
    }
}
