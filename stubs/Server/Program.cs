// Stand-in for the game's web server: answers the requests the scripts make, on this machine only.
//   GET  any .txt path                      -> the message of the day (the text file given with --motd)
//   POST .../tdp_insertLevelComplete.php    -> prints the level-complete report's fields
//   GET  .../tdp_getAllStats_ios.php        -> "completed,allstatues,allorbs,averageplaytime"
//   POST .../tdp_updateAllStats_ios.php     -> keeps the posted totals for the next request
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public static class Server
{
    public static void Main(string[] args)
    {
        string port = "8085";
        string motd = Path.Combine(AppContext.BaseDirectory, "motd.txt");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = args[i + 1];
            if (args[i] == "--motd") motd = args[i + 1];
        }
        var totals = new Dictionary<string, string> { ["completed"] = "0", ["allstatues"] = "0", ["allorbs"] = "0", ["averageplaytime"] = "0" };
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Listening on http://127.0.0.1:" + port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string path = context.Request.Url.AbsolutePath;
            var fields = new Dictionary<string, string>();
            if (context.Request.HasEntityBody)
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split('=', 2);
                    fields[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
                }
            }
            string reply = string.Empty;
            int status = 200;
            if (path.EndsWith(".txt"))
            {
                reply = File.ReadAllText(motd).TrimEnd();
            }
            else if (path.EndsWith("tdp_insertLevelComplete.php"))
            {
                Console.WriteLine("Level complete: " + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)));
            }
            else if (path.EndsWith("tdp_getAllStats_ios.php"))
            {
                reply = string.Join(",", totals["completed"], totals["allstatues"], totals["allorbs"], totals["averageplaytime"]);
            }
            else if (path.EndsWith("tdp_updateAllStats_ios.php"))
            {
                foreach (string key in totals.Keys.ToList())
                {
                    if (fields.ContainsKey(key)) totals[key] = fields[key];
                }
                Console.WriteLine("Totals: " + string.Join(",", totals.Values));
            }
            else
            {
                status = 404;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
