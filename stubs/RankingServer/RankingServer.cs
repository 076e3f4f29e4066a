// Stand-in for the online ranking script that the game posts scores to and reads the ranking from,
// which can't be had here: a small HTTP server on 127.0.0.1 that keeps the rows in memory.
// POST {"name": .., "score": ".."} stores a row (the score sent as a string, kept as an int, with the
// date as an int yyyyMMdd) and answers {"status":"ok"}; GET answers {"status":"ok","ranking":[..]}.
// Start: dotnet run --project stubs/RankingServer -- PORT
using System.Net;
using System.Text.Json;

public static class RankingServer
{
    record Row(string name, int score, int date);

    public static void Main(string[] args)
    {
        Start(int.Parse(args.Length > 0 ? args[0] : "5080"));
        Console.WriteLine($"ranking server stand-in on http://127.0.0.1:{(args.Length > 0 ? args[0] : "5080")}/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Serves on 127.0.0.1:port until the listener is stopped.</summary>
    public static HttpListener Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var rows = new List<Row>();
        Task.Run(() =>
        {
            while (listener.IsListening)
            {
                try
                {
                    Answer(listener.GetContext(), rows);
                }
                catch (HttpListenerException)
                {
                }
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context, List<Row> rows)
    {
        object answer = new { status = "ok" };
        try
        {
            if (context.Request.HttpMethod == "POST")
            {
                var body = JsonDocument.Parse(context.Request.InputStream).RootElement;
                var row = new Row(body.GetProperty("name").GetString(), int.Parse(body.GetProperty("score").GetString()), int.Parse(DateTime.Now.ToString("yyyyMMdd")));
                lock (rows)
                    rows.Add(row);
            }
            else
                lock (rows)
                    answer = new { status = "ok", ranking = rows.ToArray() };
        }
        catch (Exception e) when (e is JsonException || e is FormatException || e is KeyNotFoundException || e is InvalidOperationException)
        {
            context.Response.StatusCode = 400;
            answer = new { status = "error", message = e.Message };
        }
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(JsonSerializer.SerializeToUtf8Bytes(answer));
        context.Response.Close();
    }
}
