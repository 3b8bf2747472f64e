using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CoreUtil;
using CoreUtil.ShardPools;
using CoreUtil.XML.ClusterConfig;
using Xunit;

public class CoreUtilTests
{
    // U1
    [Fact]
    public void ThreadSafeCollectionsAndShutdownState()
    {
        // AddIfNotExist keeps the first value for a key: the second add of "a" returns false, and
        // TryGet still reads 1.
        var dict = new ThreadSafeDictionary<string, int>();
        Assert.True(dict.AddIfNotExist("a", 1));
        Assert.False(dict.AddIfNotExist("a", 2));
        // TryModify returns true for a present key even when the action changes nothing.
        Assert.True(dict.TryModify("a", v => { }));
        int value;
        Assert.True(dict.TryGet("a", out value));
        Assert.Equal(1, value);
        Assert.False(dict.TryGet("b", out value));

        var list = new ThreadSafeList<int>();
        // Four threads add 25 distinct values each, 0..99 in all, so a count of 100 shows no add
        // was lost to a race.
        Parallel(i => list.Add(i));
        Assert.Equal(100, list.Count);
        // Removing the even values of 0..99 leaves exactly 50.
        list.RemoveAll(i => i % 2 == 0);
        Assert.Equal(50, list.Count);

        var queue = new ThreadSafeQueue<int>();
        Parallel(i => queue.Enqueue(i));
        var seen = new List<int>();
        int item;
        while (queue.TryDequeue(out item)) seen.Add(item);
        // Dequeue order across threads is not fixed, so the values are compared after sorting.
        Assert.Equal(Enumerable.Range(0, 100), seen.OrderBy(i => i));

        var state = new ThreadShutdownState();
        state.ShouldShutdown = true;
        state.Error = true;
        Assert.True(state.ShouldShutdown && state.Error);
        // Reset clears ShouldShutdown but leaves Error set.
        state.Reset();
        Assert.False(state.ShouldShutdown);
        Assert.True(state.Error);
    }

    static void Parallel(Action<int> action)
    {
        // Thread t covers t*25 up to t*25+24, so thread 2 covers 50..74. Together the four threads
        // cover 0..99 once each.
        var threads = Enumerable.Range(0, 4).Select(t => new Thread(() => { for (int i = t * 25; i < t * 25 + 25; i++) action(i); })).ToList();
        threads.ForEach(t => t.Start());
        threads.ForEach(t => t.Join());
    }

    class BaseMessage : SubmoduleMessage { }
    class DerivedMessage : BaseMessage { }
    class Response : SubmoduleMessage { }

    // U2
    [Fact]
    public void MessageListenerDispatchesUpTheTypeChainAndCapsAFrame()
    {
        var listener = new SubmoduleMessageListener();
        var handled = new List<SubmoduleMessage>();
        // The handler is registered for BaseMessage. A DerivedMessage still reaches it because
        // dispatch walks up the type chain.
        listener.RegisterHandler(typeof(BaseMessage), handled.Add);
        listener.EnqueueMessage(new DerivedMessage());
        // EnqueueMessage only queues the message. The handler runs when ProcessMessages is called.
        Assert.Empty(handled);
        Assert.Equal(1, listener.ProcessMessages());
        Assert.IsType<DerivedMessage>(handled[0]);

        // Response has no handler, yet ProcessMessage returns true and the handled list stays at
        // one item.
        Assert.True(listener.ProcessMessage(new Response()));
        Assert.Single(handled);

        // Five more messages than one frame's cap are queued. The first call processes
        // c_maxMessagesPerFrame and the next call processes the remaining 5.
        for (int i = 0; i < SubmoduleMessageListener.c_maxMessagesPerFrame + 5; i++)
            listener.EnqueueMessage(new BaseMessage());
        Assert.Equal(SubmoduleMessageListener.c_maxMessagesPerFrame, listener.ProcessMessages());
        Assert.Equal(5, listener.ProcessMessages());
    }

    [Fact]
    public void AsyncListenerAnswersOnItsTimer()
    {
        // With false the handler runs on the listener's timer, so the test waits up to 5 s for it.
        var listener = new AsyncMessageListener<Response>(false);
        var done = new ManualResetEventSlim();
        object got = null;
        listener.HandlerData = "data";
        listener.HandlerFunc = (msg, data) => { got = data; done.Set(); };
        listener.EnqueueMessage(new Response());
        Assert.True(done.Wait(5000));
        Assert.Equal("data", got);

        // With true the handler has already run when EnqueueMessage returns.
        var sync = new AsyncMessageListener<Response>(true);
        bool syncHandled = false;
        sync.HandlerFunc = (msg, data) => syncHandled = true;
        sync.EnqueueMessage(new Response());
        Assert.True(syncHandled);
    }

    // U3
    [Fact]
    public void TraceLoggingWritesOnlyInsideARegisteredScope()
    {
        string file = Path.Combine(TestHome.NewTempFolder(), "trace.log");
        // The listener passes Information and above, so the Verbose line below is dropped by
        // level.
        var module = new TraceModule("coreutil-test").AddDebugLogFileListener(file, SourceLevels.Information);
        ShardEngineDebug.AddTraceModule("scope-a", module);

        // This line is logged before any scope is entered, so no module writes it.
        ShardEngineDebug.DebugLog(TraceEventType.Information, "outside");
        using (new DebugLogScope("scope-a"))
        {
            Assert.Equal("scope-a", ShardEngineDebug.GetCurrentScope());
            ShardEngineDebug.DebugLog(TraceEventType.Information, "inside");
            ShardEngineDebug.DebugLog(TraceEventType.Verbose, "filtered");
            // A scope with no registered module suppresses logging, even when nested inside a
            // registered scope.
            using (new DebugLogScope("unknown"))
                ShardEngineDebug.DebugLog(TraceEventType.Information, "unregistered");
            ShardEngineDebug.LogException(new InvalidOperationException("boom"));
        }
        // Closing the trace source flushes the file before it is read.
        module.TraceSource.Close();
        string text = File.ReadAllText(file);
        Assert.Contains("inside", text);
        Assert.Contains("boom", text);
        Assert.DoesNotContain("outside", text);
        Assert.DoesNotContain("filtered", text);
        Assert.DoesNotContain("unregistered", text);
    }

    // U4
    [Fact]
    public void PoolsReuseAndGrowOnAMiss()
    {
        var streams = new MemoryStreamPool("s", 64, 1, 2);
        var first = streams.AcquireStream();
        first.WriteByte(7);
        streams.ReleaseStream(first);
        var again = streams.AcquireStream();
        Assert.Same(first, again);
        // A released stream comes back with its length reset to zero.
        Assert.Equal(0, again.Length);
        // A second acquire while the only pooled stream is out counts as a miss. The stats then
        // read free 1, misses 1, capacity 3.
        streams.AcquireStream();
        string name; int free, initial, capacity, size, misses;
        streams.GetStats(out name, out free, out initial, out capacity, out size, out misses);
        Assert.Equal(new[] { 1, 1, 3 }, new[] { free, misses, capacity });

        var buffers = new ByteBufferPool("b", 16, 0, 1);
        var buffer = buffers.AcquireBuffer();
        // Buffers have the size given at construction, 16 bytes here, even with none preallocated.
        Assert.Equal(16, buffer.Length);
        buffers.ReleaseBuffer(buffer);
        Assert.Same(buffer, buffers.AcquireBuffer());
    }

    // U5
    [Fact]
    public void SaveBackupsRollAndTheLatestUsableIsFound()
    {
        string old = Directory.GetCurrentDirectory();
        // The backup path is relative, so the test runs in a fresh temp folder and restores the
        // working directory in finally.
        Directory.SetCurrentDirectory(TestHome.NewTempFolder());
        try
        {
            Directory.CreateDirectory(SQLiteStorageHelpers.c_BACKUP_PATH);
            // Twenty incremental saves are tagged 100..119, and one daily save is tagged 150.
            for (int tag = 100; tag < 120; tag++)
                File.WriteAllText(Path.Combine(SQLiteStorageHelpers.c_BACKUP_PATH, SQLiteStorageHelpers.BuildSaveFileName("main", tag.ToString())), "");
            File.WriteAllText(Path.Combine(SQLiteStorageHelpers.c_BACKUP_PATH, SQLiteStorageHelpers.BuildSaveFileName("main", "150", SQLiteStorageHelpers.SaveType.Daily)), "");

            SQLiteStorageHelpers.RollBackups("main");
            // After rolling, the list holds c_MAX_BACKUPS_INCREMENTAL files, newest first (tag
            // 119).
            var kept = SQLiteStorageHelpers.GetAllSaveFiles("main").Select(Path.GetFileName).ToList();
            Assert.Equal(SQLiteStorageHelpers.c_MAX_BACKUPS_INCREMENTAL, kept.Count);
            Assert.Equal("119.main.inc.save", kept[0]);

            // GetLatestSave returns the highest tag not above the bound. A bound of 140 gives 119,
            // 200 gives the daily 150, and 50 finds nothing and returns null.
            Assert.Equal("119.main.inc.save", SQLiteStorageHelpers.GetLatestSave("main", 140, "none"));
            Assert.Equal("150.main.daily.save", SQLiteStorageHelpers.GetLatestSave("main", 200, "none"));
            Assert.Null(SQLiteStorageHelpers.GetLatestSave("main", 50, "none"));
        }
        finally
        {
            Directory.SetCurrentDirectory(old);
        }
    }

    // U6
    [Fact]
    public void FileHelpersAndVersionNumbers()
    {
        string dir = TestHome.NewTempFolder();
        string file = Path.Combine(dir, "a.txt");
        File.WriteAllText(file, "x");
        file.DeleteFile();
        Assert.False(File.Exists(file));
        // DeleteFile below also accepts a null path without throwing.
        dir.DeleteDirectory();
        Assert.False(Directory.Exists(dir));
        ((string)null).DeleteFile();

        // "10.2" gives 1020, and an empty string gives 0.
        Assert.Equal(1020, "10.2".VersionToNumber());
        Assert.Equal(0, "".VersionToNumber());
    }

    // U7
    [Fact]
    public void ServerAddressesExceptionsAndXmlModels()
    {
        var address = ServerAddress.FromString("127.0.0.1:4500");
        Assert.Equal(new ServerAddress("127.0.0.1", 4500), address);
        Assert.Equal("127.0.0.1:4500", address.ToString());
        Assert.False(address.IsPrivateIP());
        Assert.True(new ServerAddress("192.168.1.2", 1).IsPrivateIP());

        ShardsException ex = new MissingScriptException("no script");
        Assert.Equal("no script", ex.Message);

        // A SortedList with the default comparer throws on a repeated key. This comparer lets key
        // 2 be held twice.
        var sorted = new SortedList<int, string>(new DuplicateKeyComparer<int>()) { { 2, "b" }, { 1, "a" }, { 2, "c" } };
        Assert.Equal(new[] { 1, 2, 2 }, sorted.Keys);

        // Round-tripping through XmlSerializer checks that ServerAddress and the Mod array
        // survive.
        var config = new ClusterConfig { ServerAddress = "127.0.0.1", Mod = new[] { new ClusterConfigMod() } };
        var serializer = new XmlSerializer(typeof(ClusterConfig));
        var writer = new StringWriter();
        serializer.Serialize(writer, config);
        var back = (ClusterConfig)serializer.Deserialize(new StringReader(writer.ToString()));
        Assert.Equal("127.0.0.1", back.ServerAddress);
        Assert.Single(back.Mod);
    }
}
