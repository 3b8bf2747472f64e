/*
 * Checks the Http singleton and the MultiThreadDownload manager against a LocalHttpServer made for
 * each test, with files written into a fresh temp folder from TestHome. The Http tests give bytes
 * to the server with Add, request the returned URL, and check both the success and the failure
 * results of fetching, posting and downloading. The download tests build item infos with Task and
 * start them through a manager. They wait on its events with ManualResetEventSlim and stop the
 * managers' timers when done. Resume is checked across two managers that find the same stored task
 * by its SourceUrl.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MonoMac.Foundation;
using quameVik.CoreFoundation;
using Xunit;

/// <summary>C8 (Http) and C7 (MultiThreadDownload) against a server on 127.0.0.1.</summary>
public class HttpAndDownloadTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own server, and
    /// Dispose shuts it down.
    /// </summary>
    private readonly LocalHttpServer server = new LocalHttpServer();
    private readonly string dir;

    public HttpAndDownloadTests()
    {
        // Ensure runs before NewTempFolder so the test home exists; each test then has a folder of
        // its own, so file checks see only that test's output.
        TestHome.Ensure();
        dir = TestHome.NewTempFolder();
    }

    public void Dispose()
    {
        server.Dispose();
    }

    /// <summary>
    /// Seeding Random with the length makes the bytes the same for equal lengths on every run, so
    /// two calls to Content(70000) give identical arrays and a failing comparison reproduces.
    /// </summary>
    private static byte[] Content(int length)
    {
        byte[] bytes = new byte[length];
        new Random(length).NextBytes(bytes);
        return bytes;
    }

    [Fact]
    public void Http_GetsPageAsTextAndBytes_AndReportsAFailedConnection()
    {
        // The page is UTF-8 with non-ASCII text, so the text assertion below checks the decoding
        // as well as the transfer.
        string page = server.Add("page.html", Encoding.UTF8.GetBytes("<p>页面</p>"));
        byte[] binary = Content(70000);
        string bin = server.Add("data.bin", binary);
        Http http = Http.GetInstance();

        string errorText;
        // The overload with an out string returns an object whose ToString is the body; a null
        // errorText marks success.
        Assert.Equal("<p>页面</p>", http.sendSynchronousRequest(page, out errorText, 5).ToString());
        Assert.Null(errorText);

        NSError error;
        // The overload with an out NSError returns raw NSData, used here for the 70000-byte binary
        // body.
        NSData data = http.sendSynchronousRequest(bin, out error, 5);
        byte[] copy = new byte[data.Length];
        // NSData exposes an unmanaged pointer, so its bytes are copied into a managed array before
        // the comparison.
        Marshal.Copy(data.Bytes, copy, 0, copy.Length);
        Assert.Equal(binary, copy);
        string file = Path.Combine(dir, "data.bin");
        Assert.True(http.DownloadFileForSync(bin, file, 5));
        Assert.Equal(binary, File.ReadAllBytes(file));

        // A refused connection: empty data and an error, no file.
        string closed = "http://127.0.0.1:1/x";
        // A failed request still returns an NSData, only empty, with the error set; Length is
        // unsigned, hence 0u.
        Assert.Equal(0u, http.sendSynchronousRequest(closed, out error, 5).Length);
        Assert.NotNull(error);
        // A failed synchronous download reports false and must not leave the target file behind.
        Assert.False(http.DownloadFileForSync(closed, Path.Combine(dir, "none"), 5));
        Assert.False(File.Exists(Path.Combine(dir, "none")));
    }

    [Fact]
    public void Http_PostsTextAndBytes_AndReadsTheEcho()
    {
        Http http = Http.GetInstance();
        // Text with a non-ASCII character must come back from the echo route unchanged; the byte
        // overload returns an array that is compared element by element.
        Assert.Equal("a=1&b=二", http.HttpPostData(server.BaseUrl + "echo", "a=1&b=二"));
        byte[] body = Content(5000);
        Assert.Equal(body, http.HttpPostData(server.BaseUrl + "echo", body));

        // A server that stalls mid-answer for 20 s: the post's 15-second timeout ends it with the error text.
        string stalled = server.Add("stalled.txt", Encoding.UTF8.GetBytes(new string('x', 100)), 10);
        Assert.NotEqual(new string('x', 100), http.HttpPostData(stalled, "a=1"));
    }

    [Fact]
    public void Http_DownloadsAsyncToDiskWithProgress()
    {
        byte[] binary = Content(300000);
        string url = server.Add("async.bin", binary);
        string file = Path.Combine(dir, "async.bin");
        // The callback writes these locals; Set in the callback and Wait in the test order those
        // writes, so after Wait returns the asserts see the final values.
        long lastReceived = 0;
        int progressCalls = 0;
        ManualResetEventSlim done = new ManualResetEventSlim();
        NSHttpDownloadStatus status = NSHttpDownloadStatus.kUnknow;
        Assert.True(Http.GetInstance().DownLoadFileForAsync(url, file, (sender, e) =>
        {
            progressCalls++;
            lastReceived = e.ReceiveLength;
            // Calls with other statuses are only progress; only success or error ends the wait.
            if (e.FinishedStatus == NSHttpDownloadStatus.kFinishedloadingSuccess || e.FinishedStatus == NSHttpDownloadStatus.kFailedWithError)
            {
                status = e.FinishedStatus;
                done.Set();
            }
        }));
        // The 15-second bound makes a hung download fail the test instead of blocking it.
        Assert.True(done.Wait(TimeSpan.FromSeconds(15)));
        Assert.Equal(NSHttpDownloadStatus.kFinishedloadingSuccess, status);
        // More than two calls shows that progress for the 300000-byte body came in several steps,
        // not only at the end.
        Assert.True(progressCalls > 2);
        Assert.Equal(binary.Length, lastReceived);
        Assert.Equal(binary, File.ReadAllBytes(file));
        // No .download side file may remain once the download has finished.
        Assert.False(File.Exists(file + ".download"));
    }

    [Fact]
    public void Http_AsyncDownloadOfAMissingFileFailsAndWritesNoFile()
    {
        string file = Path.Combine(dir, "missing.bin");
        ManualResetEventSlim done = new ManualResetEventSlim();
        NSHttpDownloadStatus status = NSHttpDownloadStatus.kUnknow;
        // The server answers 404.
        Assert.True(Http.GetInstance().DownLoadFileForAsync(server.BaseUrl + "missing.bin", file, (sender, e) =>
        {
            if (e.FinishedStatus == NSHttpDownloadStatus.kFinishedloadingSuccess || e.FinishedStatus == NSHttpDownloadStatus.kFailedWithError)
            {
                status = e.FinishedStatus;
                done.Set();
            }
        }));
        // A 404 ends in kFailedWithError, with neither the target nor its .download file on disk.
        Assert.True(done.Wait(TimeSpan.FromSeconds(15)));
        Assert.Equal(NSHttpDownloadStatus.kFailedWithError, status);
        Assert.False(File.Exists(file));
        Assert.False(File.Exists(file + ".download"));
    }

    /// <summary>
    /// SourceUrl gets a fresh GUID unless one is given, so each call adds a new key to the shared
    /// task store; passing source reuses a stored task's key, as the resume test does.
    /// </summary>
    private MultiThreadDownloadItemInfo Task(string url, string name, string source = null)
    {
        return new MultiThreadDownloadItemInfo
        {
            FileUrl = url,
            SourceUrl = source ?? url + "?source=" + Guid.NewGuid().ToString("N"),
            SavePath = dir,
            FileName = name,
            AppName = name,
            version = "1.0",
        };
    }

    [Fact]
    public void Download_NewTaskCompletesWithEventsAndIsStored()
    {
        byte[] binary = Content(150000);
        MultiThreadDownloadItemInfo info = Task(server.Add("app.ipa", binary), "app.ipa");
        MultiThreadDownload manager = new MultiThreadDownload();
        int added = 0, started = 0;
        ManualResetEventSlim finished = new ManualResetEventSlim();
        // TaskAdd is checked right after NewTask returns, so it must fire during that call;
        // TaskStart is only checked once the download has finished.
        manager.TaskAdd += item => added++;
        manager.TaskStart += item => started++;
        manager.Finishedloading += (sender, item) => finished.Set();
        try
        {
            MultiThreadDownloadItem task = manager.NewTask(info);
            Assert.Equal(1, added);
            Assert.True(finished.Wait(TimeSpan.FromSeconds(15)));
            Assert.Equal(1, started);
            Assert.Equal(binary, File.ReadAllBytes(Path.Combine(dir, "app.ipa")));
            // A finished download leaves no .temp files in the folder.
            Assert.Empty(Directory.GetFiles(dir, "*.temp*"));

            // The stored record is looked up by SourceUrl and must have the same TaskId, a
            // Completed state and the full byte count.
            MultiThreadDownloadItemInfo stored = MultiThreadDownloadDB.GetInstance().Get_Task(info.SourceUrl);
            Assert.Equal(task.ItemInfo.TaskId, stored.TaskId);
            Assert.Equal(NSTaskState.Completed, stored.Status);
            Assert.Equal(binary.Length, stored.ReceivingBytes);
        }
        finally
        {
            // StopDownTimer runs even when an assertion fails, so the manager's timer does not
            // keep running after the test.
            manager.StopDownTimer();
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Download_StoppedTaskResumesInANewManagerFromWhereItStopped(bool addedAgain)
    {
        byte[] binary = Content(200000);
        // 65536 is also the ReceivingBytes value the handler below waits for, so the first manager
        // is stopped with exactly that much received.
        MultiThreadDownloadItemInfo info = Task(server.Add("big.ipa", binary, 65536), "big.ipa");
        MultiThreadDownload first = new MultiThreadDownload();
        ManualResetEventSlim receiving = new ManualResetEventSlim();
        // Set once the first part has arrived and the speed timer has ticked: 64 KiB over one or more seconds.
        first.ProgressChanged += item => { if (item.ReceivingBytes == 65536 && !string.IsNullOrEmpty(item.Speed) && item.Speed[0] != '-') receiving.Set(); };
        MultiThreadDownloadItem task = first.NewTask(info);
        Assert.True(receiving.Wait(TimeSpan.FromSeconds(15)));
        // The speed text has two decimals and a K/s unit.
        Assert.Matches(@"^\d+\.\d\d K/s$", task.ItemInfo.Speed);
        // Stop and StopDownTimer end the first manager before Release is set, and the checks after
        // them show a kept .temp part and no final file.
        first.Stop(task);
        first.StopDownTimer();
        server.Release.Set();
        Assert.True(File.Exists(Path.Combine(dir, "big.ipa.temp")));
        Assert.False(File.Exists(Path.Combine(dir, "big.ipa")));

        MultiThreadDownload second = new MultiThreadDownload();
        ManualResetEventSlim finished = new ManualResetEventSlim();
        second.Finishedloading += (sender, item) => finished.Set();
        try
        {
            // Restarted from the stored list, or added again by the caller, which finds the partial file.
            if (addedAgain)
                second.NewTask(Task(info.FileUrl, "big.ipa", info.SourceUrl));
            else
                second.Start(second.GetItems(ResourceClass.All, ResourceType.All, NSTaskState.Stop)
                    .Single(item => item.ItemInfo.SourceUrl == info.SourceUrl));
            // In both cases the second manager must finish the file within 15 s.
            Assert.True(finished.Wait(TimeSpan.FromSeconds(15)));
        }
        finally
        {
            second.StopDownTimer();
        }
        Assert.Equal(binary, File.ReadAllBytes(Path.Combine(dir, "big.ipa")));
        // Exactly one range request was recorded. It starts after the 65536 kept bytes and ends at
        // the last byte: for 200000 bytes that is bytes=65536-199999.
        string range = Assert.Single(server.Ranges);
        Assert.Equal("bytes=" + 65536 + "-" + (binary.Length - 1), range);
    }

    [Fact]
    public void Download_MissingFileEndsInFailure()
    {
        // The server was given nothing under missing.ipa, so the request fails.
        MultiThreadDownloadItemInfo info = Task(server.BaseUrl + "missing.ipa", "missing.ipa");
        MultiThreadDownload manager = new MultiThreadDownload();
        ManualResetEventSlim failed = new ManualResetEventSlim();
        manager.FailureError += (sender, item) => failed.Set();
        try
        {
            MultiThreadDownloadItem task = manager.NewTask(info);
            Assert.True(failed.Wait(TimeSpan.FromSeconds(15)));
            // After FailureError the item's Status is Failed and no target file exists.
            Assert.Equal(NSTaskState.Failed, task.ItemInfo.Status);
            Assert.False(File.Exists(Path.Combine(dir, "missing.ipa")));
        }
        finally
        {
            manager.StopDownTimer();
        }
    }
}
