/*
 * Tracks which apps from a remote bucket are installed under the local Apps folder, and installs,
 * updates and removes them. Initialize rebuilds AppStatus and the description cache, first from
 * local folders and then from the bucket listing. Initialize, Update and UninstallSoftware each
 * end by firing onUpdatedApps. Every bucket read goes through Fetch, which starts an AWSInterface
 * coroutine on iDManagerController.Instance and awaits its callback, so that controller has to
 * exist first. AutoUpdate chains CheckAppUpdate and Update for each installed app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace iDConsole.Core.Services
{
    // Catalogue: the bucket's Apps/<id>/ (version.txt, description.txt, program <id>), installed
    // under persistentDataPath/Apps/<id>/.
    public static class UpdateService
    {
        private const string Bucket = "velsalix-assets";

        public delegate void UpdatedApps(bool justInstalled = false);
        public static UpdatedApps onUpdatedApps;

        /// <summary>
        /// Maps an app id to true when installed locally and to false when it is only listed in the
        /// bucket.
        /// </summary>
        public static Dictionary<string, bool> AppStatus = new Dictionary<string, bool>();
        private static Dictionary<string, string> descriptions = new Dictionary<string, string>();

        private static string AppsPath => Path.Combine(Application.persistentDataPath, "Apps");

        // Runs one of AWSInterface's coroutines on the controller and waits for its callback.
        private static Task<T> Fetch<T>(Func<Action<T>, IEnumerator> routine)
        {
            // The task completes only through the callback, so a routine that never calls it
            // leaves the await pending for good.
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            iDManagerController.Instance.StartCoroutine(routine(done.SetResult));
            return done.Task;
        }

        private static string ReadLocal(string id, string file)
        {
            string path = Path.Combine(AppsPath, id, file);
            // A missing file reads as empty, which Version turns into -1.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse as 1.5 on every locale; empty or unparsable text
        /// gives -1.
        /// </summary>
        private static double Version(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : -1d;

        public static string GetAppDescription(string id) => descriptions.GetValueOrDefault(id, "");

        public static async Task Initialize()
        {
            AppStatus.Clear();
            descriptions.Clear();
            if (Directory.Exists(AppsPath))
            {
                foreach (string dir in Directory.GetDirectories(AppsPath))
                {
                    string id = Path.GetFileName(dir);
                    AppStatus[id] = true;
                    descriptions[id] = ReadLocal(id, "description.txt");
                }
            }
            string[] keys = await Fetch<string[]>(done => AWSInterface.ListBucketObjects(Bucket, done, "Apps/"));
            // Each key's text before its first slash is taken as the id, so "notes/version.txt"
            // and "notes/notes" both give the single id "notes" after Distinct.
            foreach (string id in keys.Where(k => k.Contains('/')).Select(k => k.Split('/')[0]).Distinct().ToList())
            {
                // The bucket's description replaces any local one read above.
                descriptions[id] = await Fetch<string>(done => AWSInterface.GetItemString(Bucket, "Apps/" + id + "/description.txt", done));
                // TryAdd leaves installed apps at true and adds bucket-only apps as false.
                AppStatus.TryAdd(id, false);
            }
            onUpdatedApps?.Invoke(false);
        }

        // The published version when it is newer than the installed one, else -1.
        public static async Task<double> CheckAppUpdate(string id)
        {
            double remote = Version(await Fetch<string>(done => AWSInterface.GetItemString(Bucket, "Apps/" + id + "/version.txt", done)));
            // Versions compare as doubles: remote "1.2" against local "1.10" is 1.2 > 1.1, so 1.2
            // is returned. With no local file the local side is -1, so any parsable remote version
            // counts as newer.
            return remote > Version(ReadLocal(id, "version.txt")) ? remote : -1d;
        }

        public static async Task Update(string id, bool justInstalled)
        {
            // Bucket key and local file name are the same relative path.
            string folder = "Apps/" + id + "/";
            await Fetch<byte[]>(done => AWSInterface.GetItemBytes(Bucket, folder + id, done, folder + id));
            await Fetch<string>(done => AWSInterface.GetItemString(Bucket, folder + "version.txt", done, folder + "version.txt"));
            descriptions[id] = await Fetch<string>(done => AWSInterface.GetItemString(Bucket, folder + "description.txt", done, folder + "description.txt"));
            string program = Path.Combine(AppsPath, id, id);
            // Adds user execute permission to the program while keeping its other mode bits;
            // File.SetUnixFileMode is not supported on Windows and throws there.
            File.SetUnixFileMode(program, File.GetUnixFileMode(program) | UnixFileMode.UserExecute);
            AppStatus[id] = true;
            onUpdatedApps?.Invoke(justInstalled);
        }

        public static bool UninstallSoftware(string id)
        {
            try
            {
                // Any failure, a missing folder included, returns false and leaves AppStatus and
                // the listeners untouched.
                Directory.Delete(Path.Combine(AppsPath, id), true);
            }
            catch
            {
                return false;
            }
            AppStatus[id] = false;
            onUpdatedApps?.Invoke(false);
            return true;
        }

        public static async Task AutoUpdate()
        {
            // ToList takes the installed ids before any await, so Update's writes to AppStatus
            // don't touch the sequence being looped over.
            foreach (string id in AppStatus.Where(app => app.Value).Select(app => app.Key).ToList())
            {
                if (await CheckAppUpdate(id) != -1d)
                    await Update(id, false);
            }
        }
    }
}
