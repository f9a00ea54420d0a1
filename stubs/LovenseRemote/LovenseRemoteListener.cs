// Stand-in for the Lovense Remote app's local HTTP API (the toy's side): answers POST /command on 127.0.0.1.
// GetToys lists the toys it was given; Function and Preset answer code 200; anything else code 400.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace LovenseRemote;

public sealed class LovenseRemoteListener : IDisposable
{
    private readonly string[] _toys;
    private HttpListener _listener;

    public LovenseRemoteListener(int port, params string[] toys)
    {
        Port = port;
        _toys = toys;
    }

    public int Port { get; }

    /// <summary>The line printed for each command received, oldest first.</summary>
    public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

    public void Start()
    {
        _listener = new HttpListener();
        _listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _listener.Start();
        HttpListener listener = _listener;
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                try
                {
                    Answer(await listener.GetContextAsync());
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                {
                    return;
                }
            }
        });
    }

    public void Stop() => _listener?.Close();

    public void Dispose() => Stop();

    private void Answer(HttpListenerContext context)
    {
        string answer = "{\"code\":400,\"type\":\"ERROR\"}";
        if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/command")
        {
            JsonNode body = null;
            try
            {
                body = JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
            }
            catch (System.Text.Json.JsonException)
            {
            }

            string command = body?["command"]?.ToString();
            string line = string.Join(" ", new[]
            {
                command,
                body?["action"]?.ToString() ?? body?["name"]?.ToString(),
                body?["timeSec"] == null ? null : "timeSec=" + body["timeSec"],
                "X-platform=" + context.Request.Headers["X-platform"]
            }.Where(part => part != null));
            Lines.Enqueue(line);
            Console.WriteLine(line);

            if (command == "GetToys")
            {
                string toys = string.Join(",", _toys.Select((toy, i) => $"{{\"id\":\"toy{i}\",\"name\":\"{toy}\"}}"));
                answer = "{\"code\":200,\"data\":{\"toys\":[" + toys + "],\"platform\":\"pc\"},\"type\":\"OK\"}";
            }
            else if (command == "Function" || command == "Preset")
            {
                answer = "{\"code\":200,\"type\":\"OK\"}";
            }
        }
        else
        {
            context.Response.StatusCode = 404;
        }

        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
