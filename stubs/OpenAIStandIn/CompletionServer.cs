// Stand-in for the OpenAI chat completions API, which cannot be reached here: answers POST /v1/chat/completions in the
// API's shape with a reply made from the request's last message (its count of lines and words, and its last line).
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

var server = new CompletionServer(args.Length > 0 ? args[0] : "http://127.0.0.1:5005/");
Console.WriteLine("Chat completions stand-in listening on " + server.url);
Thread.Sleep(Timeout.Infinite);

public class CompletionServer
{
    public readonly string url;
    private readonly HttpListener listener = new HttpListener();

    public CompletionServer(string url)
    {
        this.url = url;
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (true)
        {
            var context = await listener.GetContextAsync();
            var response = context.Response;
            if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/v1/chat/completions"))
            {
                response.StatusCode = 404;
                response.Close();
                continue;
            }
            var request = await JsonDocument.ParseAsync(context.Request.InputStream);
            // Only the last message is read and the model is ignored; the real API answers from
            // the whole conversation.
            var message = request.RootElement.GetProperty("messages").EnumerateArray().Last().GetProperty("content").GetString();
            var lines = message.Trim().Split('\n');
            var words = message.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            var reply = $"Read {lines.Length} lines and {words} words, ending: {lines.Last()}";
            var body = JsonSerializer.SerializeToUtf8Bytes(new { choices = new[] { new { message = new { role = "assistant", content = reply } } } });
            response.ContentType = "application/json";
            await response.OutputStream.WriteAsync(body);
            response.Close();
        }
    }
}
