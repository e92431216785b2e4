using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

// Loads the built scene, runs a frame about every 16 ms and takes one command a line from standard input.
public static class Program
{
    public static int Main()
    {
        var queue = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                queue.Enqueue(line);
            }
            queue.Enqueue(null);
        }) { IsBackground = true }.Start();
        SceneHost.Load(SceneBuilder.Build());
        // Lets the start-up settle, as a user would wait for the window.
        Commands.Execute("wait 0.5", Console.Out);
        while (true)
        {
            SceneHost.Frame();
            if (queue.TryDequeue(out var cmd))
            {
                if (cmd == null)
                {
                    break;
                }
                Console.WriteLine("> " + cmd);
                if (!Commands.Execute(cmd, Console.Out))
                {
                    break;
                }
            }
            Thread.Sleep(Commands.FrameSleepMs);
        }
        SceneHost.Quit();
        return 0;
    }
}
