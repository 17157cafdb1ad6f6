// Stands for the game's server: answers each request with its method, raw URL and body, and with a
// 500 when the path asks to fail.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public static class EchoServer
{
    public static void Main(string[] args)
    {
        Start(args[0]);
        Console.WriteLine($"Echoing on {args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                _ = Task.Run(() => Answer(context));
            }
        });
        return listener;
    }

    private static void Answer(HttpListenerContext context)
    {
        using var body = new MemoryStream();
        context.Request.InputStream.CopyTo(body);
        context.Response.StatusCode = context.Request.Url.AbsolutePath.Contains("fail") ? 500 : 200;
        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes($"{context.Request.HttpMethod} {context.Request.RawUrl}\n"));
        context.Response.OutputStream.Write(body.ToArray());
        context.Response.Close();
    }
}
