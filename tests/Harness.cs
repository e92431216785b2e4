/*
 * Gives every test a fresh temporary folder tree, points the program at it and at a locally
 * started account server through environment variables, and drives the built scene by text
 * commands. Static state is set up once per test process: first the repository root, then the
 * server process, whose output lines are collected for ServerPrinted. xUnit builds a new instance
 * for each test, which calls Start or a helper built on it, then acts and waits with Do, Until and
 * UntilShown, advancing frames as it goes. Dispose unloads the scene and deletes the folder tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test: its own data and autostart folders and bucket copy, the account server stand-in, and
// the scene that the start program builds, driven through its commands.
public abstract class Harness : IDisposable
{
    /// <summary>
    /// Static initializers run in textual order, so Repo and ServerLines are set before StartServer
    /// reads them for the data path and the ready line; putting ServerUrl above them would break
    /// the server start. FindRepo walks up from the test output folder until it meets
    /// Launcher.csproj.
    /// </summary>
    protected static readonly string Repo = FindRepo(AppContext.BaseDirectory);
    protected static readonly List<string> ServerLines = new List<string>();
    protected static readonly string ServerUrl = StartServer();
    /// <summary>
    /// A new folder per test instance, holding the data folder, the bucket copy and the autostart
    /// file.
    /// </summary>
    protected readonly string Dir = Directory.CreateTempSubdirectory("launcher").FullName;
    protected readonly List<string> Log = new List<string>();

    protected string Data => Path.Combine(Dir, "data");
    protected string Bucket => Path.Combine(Dir, "s3", "velsalix-assets");
    protected string Autostart => Path.Combine(Dir, "config", "autostart", "Launcher.desktop");

    protected Harness()
    {
        // Environment variables and statics are process-wide, which is why parallel runs are
        // turned off for the assembly; each constructor sets every variable again, so changes made
        // by an earlier test (SelfUpdateCheck and OnlinePacks make some) don't carry over.
        Environment.SetEnvironmentVariable("ADBAPI_URL", ServerUrl);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Data);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
        Environment.SetEnvironmentVariable("S3_STUB_ROOT", Path.Combine(Dir, "s3"));
        Environment.SetEnvironmentVariable("VERSION_INFO_URL", Path.Combine(Repo, "stubs", "patch", "VersionInfo.xml"));
        // Copies the whole stubs/s3 tree, keeping relative paths, into this test's folder, so
        // tests can rewrite bucket files such as version.txt without touching the repository.
        foreach (string file in Directory.GetFiles(Path.Combine(Repo, "stubs", "s3"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(Dir, "s3", Path.GetRelativePath(Path.Combine(Repo, "stubs", "s3"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // Log is read under the same lock in Logged.
        Application.logMessageReceived += OnLog;
        Commands.FrameSleepMs = 1;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        lock (Log)
        {
            Log.Add(condition);
        }
    }

    public void Dispose()
    {
        SceneHost.Unload();
        Application.logMessageReceived -= OnLog;
        Directory.Delete(Dir, true);
    }

    // A start of the program: what a new process would have, then the built scene.
    protected void Start()
    {
        // Static delegate fields in the program's own types are cleared, so handlers added during
        // an earlier start don't carry over into this one; types with open generic parameters are
        // skipped because SetValue can't set their static fields.
        SceneHost.Unload();
        foreach (Type type in typeof(App).Assembly.GetTypes().Where(t => t.Namespace == null || t.Namespace.StartsWith("iDConsole")))
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !type.ContainsGenericParameters)
                {
                    field.SetValue(null, null);
                }
            }
        }
        // Resetting this flag lets SelfPatchingApp act again on every Start, which SelfUpdateCheck
        // relies on.
        typeof(SelfPatchingApp).GetField("executed", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        SceneHost.Load(SceneBuilder.Build());
        // Half a second of frames lets the scene's start-up run before the test acts.
        Do("wait 0.5");
    }

    protected string Do(params string[] lines)
    {
        // Each line is executed and then one frame is run, so the scene can react before the next
        // line; the result is all text the commands wrote.
        StringWriter output = new StringWriter();
        foreach (string line in lines)
        {
            Commands.Execute(line, output);
            SceneHost.Frame();
        }
        return output.ToString();
    }

    protected string Show() => Commands.Show();

    protected void Until(Func<bool> done, string what)
    {
        // Runs frames with a 1 ms pause until done holds; after 15 seconds the assertion fails
        // with the current screen dump in its message.
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < 15000, "timed out waiting for " + what + "\n" + Show());
            SceneHost.Frame();
            Thread.Sleep(1);
        }
    }

    protected void UntilShown(string text) => Until(() => Show().Contains(text), text);

    protected bool Logged(string text)
    {
        lock (Log)
        {
            return Log.Any(line => line.Contains(text));
        }
    }

    protected static bool ServerPrinted(string text)
    {
        lock (ServerLines)
        {
            return ServerLines.Any(line => line != null && line.Contains(text));
        }
    }

    /// <summary>
    /// Frames keep running while it waits, as in Until, so work driven by the frame loop can
    /// complete the task.
    /// </summary>
    protected void Await(Task task) => Until(() => task.IsCompleted, "task");

    protected T Await<T>(Task<T> task)
    {
        // The task has already completed, so Result doesn't block; a failed task makes it throw an
        // AggregateException.
        Await((Task)task);
        return task.Result;
    }

    // Runs one of AWSInterface's coroutines on the controller, as the launcher does.
    protected T Run<T>(Func<Action<T>, IEnumerator> routine)
    {
        // The routine gets SetResult as its completion callback and runs on the controller's
        // frames, which Await keeps going; a second call of the callback would throw, since a
        // TaskCompletionSource completes only once.
        TaskCompletionSource<T> done = new TaskCompletionSource<T>();
        iDManagerController.Instance.StartCoroutine(routine(done.SetResult));
        return Await(done.Task);
    }

    /// <summary>
    /// Submits the password without waiting for the outcome; callers wait for the screen they
    /// expect.
    /// </summary>
    protected void SignIn(string email = "ada@northhigh.example", string password = "password1", bool remember = false)
    {
        Do("type Email " + email, "click Submit");
        UntilShown("Enter Password");
        Do("type Password " + password);
        if (remember)
        {
            Do("click RememberMe");
        }
        Do("click Submit");
    }

    protected void ShowAvailable(bool remember = false)
    {
        Start();
        SignIn(remember: remember);
        UntilShown("Installed Apps");
        Do("click Available");
        UntilShown("\"INSTALL\"");
    }

    /// <summary>
    /// Starts fresh, installs atlas from the Available tab and dismisses the finished notice.
    /// </summary>
    protected void Install(bool remember = false)
    {
        ShowAvailable(remember);
        Do("click INSTALL", "click Yes");
        UntilShown("atlas Up to Date");
        Do("click OK");
    }

    /// <summary>
    /// Paths are relative to the first root object: "MenuBar/Apps" takes child MenuBar, then its
    /// child Apps. A missing name makes Transform.Find give null and the next step throw.
    /// </summary>
    protected static GameObject Find(string path) => path.Split('/').Aggregate(SceneHost.Roots.First().transform, (t, name) => t.Find(name)).gameObject;

    private static string FindRepo(string dir) => File.Exists(Path.Combine(dir, "Launcher.csproj")) ? dir : FindRepo(Path.GetDirectoryName(dir));

    private static string StartServer()
    {
        // Binding port 0 lets the OS pick a free port, which is read and released for the server
        // to take.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string dll = Path.Combine(AppContext.BaseDirectory, "AdbServer.dll");
        ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        info.ArgumentList.Add(dll);
        info.ArgumentList.Add("--port");
        info.ArgumentList.Add(port.ToString());
        info.ArgumentList.Add("--data");
        info.ArgumentList.Add(Path.Combine(Repo, "stubs", "AdbServer", "data.json"));
        Process server = Process.Start(info);
        // The server is killed when the test process exits.
        AppDomain.CurrentDomain.ProcessExit += (sender, args) => server.Kill();
        // The handler is attached before BeginOutputReadLine, so no line is missed; the last event
        // of the stream carries null Data, hence the null check in ServerPrinted.
        server.OutputDataReceived += (sender, line) =>
        {
            lock (ServerLines)
            {
                ServerLines.Add(line.Data);
            }
        };
        server.BeginOutputReadLine();
        // Waits at most 30 seconds for the server's "listening on" line before the URL is handed
        // out.
        SpinWait.SpinUntil(() => ServerPrinted("listening on"), 30000);
        return "http://127.0.0.1:" + port + "/";
    }
}
