// Stand-in for the microblog's OData data service: HTTP on this machine, an in-memory store loaded from a seed file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

public class User
{
    public string Username { get; set; }
    public string ProfileImage { get; set; }
}

public class Yelp
{
    public int YelpId { get; set; }
    public string Message { get; set; }
    public DateTime YelpDate { get; set; }
    public User User { get; set; }
}

public class Feed<T>
{
    public T d { get; set; }
}

public class DataService
{
    readonly HttpListener listener = new();
    readonly Dictionary<string, (User User, string Password)> users = new();
    readonly List<Yelp> yelps = new();

    public DataService(int port, string seedFile)
    {
        foreach (var f in File.ReadAllLines(seedFile).Select(l => l.Split(new[] { ' ' }, 4)))
            if (f[0] == "user") users[f[1]] = (new User { Username = f[1], ProfileImage = f.ElementAtOrDefault(3) }, f[2]);
            else Add(users[f[1]].User, f[3], DateTime.UtcNow.AddMinutes(-double.Parse(f[2])));
        listener.Prefixes.Add($"http://*:{port}/");
    }

    static void Main(string[] args)
    {
        new DataService(int.Parse(args[0]), args[1]).Start();
        Console.WriteLine("data service listening on port " + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
                try { var c = listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Answer(c)); }
                catch (HttpListenerException) { }
        }) { IsBackground = true }.Start();
    }

    public void Stop() => listener.Stop();

    public Yelp Add(User user, string message, DateTime date)
    {
        lock (yelps)
        {
            var yelp = new Yelp { YelpId = yelps.Count + 1, Message = message, YelpDate = date, User = user };
            yelps.Add(yelp);
            return yelp;
        }
    }

    User SignedIn(string authorization)
    {
        if (authorization?.StartsWith("Basic ") != true) return null;
        var p = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
        return users.TryGetValue(p[0], out var u) && u.Password == p.ElementAtOrDefault(1) ? u.User : null;
    }

    void Answer(HttpListenerContext c)
    {
        var rq = c.Request;
        var rs = c.Response;
        var set = rq.Url.Segments.Last();
        var user = SignedIn(rq.Headers["Authorization"]);
        if (user == null && (set != "Yelps" || rq.HttpMethod == "POST"))
        {
            rs.StatusCode = 401;
            rs.AddHeader("WWW-Authenticate", "Basic realm=\"api\"");
        }
        else if (rq.HttpMethod == "POST")
        {
            var posted = (Yelp)new DataContractJsonSerializer(typeof(Yelp)).ReadObject(rq.InputStream);
            rs.StatusCode = 201;
            Write(rs, new Feed<Yelp> { d = Add(user, posted.Message, DateTime.UtcNow) });
        }
        else
        {
            IEnumerable<Yelp> found;
            lock (yelps) found = yelps.Where(y => set == "Yelps" || set == "MyTimeline" && y.User == user || set == "MyMentions" && y.Message.Contains("@" + user.Username)).ToList();
            var q = rq.QueryString;
            // $orderby always sorts by YelpDate, whatever property it names, and only checks for a
            // trailing " desc", unlike OData, which orders by the property given.
            if (q["$orderby"] is string order) found = order.EndsWith(" desc") ? found.OrderByDescending(y => y.YelpDate) : found.OrderBy(y => y.YelpDate);
            if (q["$top"] is string top) found = found.Take(int.Parse(top));
            // $expand counts only when it is exactly User; otherwise User is sent as null, unlike
            // OData v2 JSON, which gives an unexpanded link as a deferred object.
            var expand = q["$expand"] == "User";
            Write(rs, new Feed<List<Yelp>> { d = found.Select(y => new Yelp { YelpId = y.YelpId, Message = y.Message, YelpDate = y.YelpDate, User = expand ? y.User : null }).ToList() });
        }
        rs.Close();
    }

    static void Write<T>(HttpListenerResponse rs, Feed<T> body)
    {
        rs.ContentType = "application/json";
        new DataContractJsonSerializer(typeof(Feed<T>)).WriteObject(rs.OutputStream, body);
    }
}
