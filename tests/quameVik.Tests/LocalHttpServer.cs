using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// An HTTP server on 127.0.0.1 (a free port) for the tests: serves the files added to it (answering
/// Range requests with 206), echoes POST bodies at /echo, answers 404 to anything else. A file marked
/// to stall sends only its first bytes to a request without Range, then waits until Release is set.
/// </summary>
public sealed class LocalHttpServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    private readonly Dictionary<string, int> stalls = new Dictionary<string, int>();
    public readonly List<string> Ranges = new List<string>();
    public readonly ManualResetEventSlim Release = new ManualResetEventSlim(false);
    public readonly string BaseUrl;

    public LocalHttpServer()
    {
        // Port 0 makes the system pick a free port; the probe is stopped again so the HttpListener
        // can bind that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        BaseUrl = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(BaseUrl);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public string Add(string name, byte[] content, int stallAfter = -1)
    {
        lock (files)
        {
            files[name] = content;
            if (stallAfter >= 0)
                stalls[name] = stallAfter;
        }
        return BaseUrl + name;
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContext throws once Dispose closes the listener, and that ends this thread.
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; }
            // Each request runs on the thread pool, so a stalled response never blocks accepting
            // the next request.
            ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
        }
    }

    private void Answer(HttpListenerContext ctx)
    {
        HttpListenerResponse res = ctx.Response;
        try
        {
            string name = ctx.Request.Url.AbsolutePath.TrimStart('/');
            byte[] body;
            int stallAfter = -1;
            lock (files)
            {
                if (!files.TryGetValue(name, out body))
                    body = null;
                if (body != null && stalls.ContainsKey(name))
                    stallAfter = stalls[name];
            }
            // echo is checked after the lookup, so its body replaces any file added under that
            // name.
            if (name == "echo")
            {
                MemoryStream copy = new MemoryStream();
                ctx.Request.InputStream.CopyTo(copy);
                body = copy.ToArray();
            }
            else if (body == null)
            {
                res.StatusCode = 404;
                body = new byte[] { (byte)'n', (byte)'o' };
            }
            long from = 0, to = body.Length - 1;
            string range = ctx.Request.Headers["Range"];
            // Only a 200 answer honours Range, so a 404 ignores it; each honoured header is
            // recorded for the tests to inspect.
            if (range != null && res.StatusCode == 200)
            {
                lock (Ranges)
                    Ranges.Add(range);
                // Example: "bytes=100-" on a 1000-byte body gives 206, Content-Range "bytes
                // 100-999/1000" and 900 bytes.
                string[] parts = range.Substring("bytes=".Length).Split('-');
                from = long.Parse(parts[0]);
                if (parts[1].Length > 0)
                    to = Math.Min(to, long.Parse(parts[1]));
                res.StatusCode = 206;
                res.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + body.Length);
            }
            // The full length is declared before a stall, so the client sees a truncated body
            // until Release is set.
            res.ContentLength64 = to - from + 1;
            Stream output = res.OutputStream;
            if (range == null && stallAfter >= 0)
            {
                output.Write(body, 0, stallAfter);
                output.Flush();
                // Release stays set once set, so later stalls do not wait; the timeout bounds a
                // test that never sets it.
                Release.Wait(TimeSpan.FromSeconds(20));
                from = stallAfter;
            }
            output.Write(body, (int)from, (int)(to - from + 1));
        }
        catch (Exception)
        {
        }
        finally
        {
            // Close can throw when the client has already gone.
            try { res.Close(); } catch (Exception) { }
        }
    }

    public void Dispose()
    {
        // Set before closing, so stalled handlers finish their writes and end.
        Release.Set();
        listener.Close();
    }
}
