/*
 * Keeps the launcher's local state under Application.persistentDataPath. The remember and
 * auto-update flags live in settings.json, and every setter rewrites that file at once. Initialize
 * must run first: it creates the folder, then loads the settings or writes the defaults. Saved
 * credentials go to user.dat, encrypted with AES-CBC under a random key kept in key.dat.
 * Start-at-login is an XDG autostart .desktop file. RunApp starts an installed app and forwards
 * its output to the Unity log.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Process = System.Diagnostics.Process;
using UnityEngine;
using iDConsole.Core.Helpers;
using iDConsole.Core.Models;

namespace iDConsole.Core.Services
{
    public static class FileIO
    {
        private class Settings
        {
            public bool remember;
            public bool autoUpdate;
        }

        private static Settings settings = new Settings();

        private static string Root => Application.persistentDataPath;
        private static string SettingsPath => Path.Combine(Root, "settings.json");
        private static string UserPath => Path.Combine(Root, "user.dat");
        private static string KeyPath => Path.Combine(Root, "key.dat");

        // The XDG autostart entry of this user.
        private static string StartupPath
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // With XDG_CONFIG_HOME unset or empty, the path is
                // ~/.config/autostart/Launcher.desktop.
                return Path.Combine(string.IsNullOrEmpty(config) ? Path.Combine(home, ".config") : config, "autostart", "Launcher.desktop");
            }
        }

        public static bool GetFirstRun() => !File.Exists(SettingsPath);

        public static void Initialize()
        {
            Directory.CreateDirectory(Root);
            // On first run the defaults (both flags false) are written at once, so after this
            // GetFirstRun returns false.
            settings = GetFirstRun() ? new Settings() : JsonConvert.DeserializeObject<Settings>(File.ReadAllText(SettingsPath));
            SaveSettings();
        }

        public static void Deinitialize() => SaveSettings();

        private static void SaveSettings() => File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(settings));

        public static bool GetRemember() => settings.remember;

        public static void SetRemember(bool state)
        {
            settings.remember = state;
            SaveSettings();
        }

        public static bool GetUpdate() => settings.autoUpdate;

        public static void SetUpdate(bool state)
        {
            settings.autoUpdate = state;
            SaveSettings();
        }

        public static bool GetRunStartup() => File.Exists(StartupPath);

        public static void SetRunStartup(bool state)
        {
            // The autostart folder is created even when removing; File.Delete does nothing when
            // the file does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(StartupPath));
            if (!state)
            {
                File.Delete(StartupPath);
                return;
            }
            // When run through dotnet, the program's assembly follows.
            string exec = "\"" + Environment.ProcessPath + "\"";
            // Under dotnet the entry reads "<dotnet path>" "<assembly path>"; otherwise it is the
            // executable alone.
            if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
                exec += " \"" + Assembly.GetEntryAssembly().Location + "\"";
            File.WriteAllText(StartupPath, "[Desktop Entry]\nType=Application\nName=Launcher\nExec=" + exec + "\n");
        }

        public static void SaveUser(SecurityUserData user)
        {
            string[] credentials = { DataUtilities.ConvertToUnsecureString(user.un), DataUtilities.ConvertToUnsecureString(user.pw) };
            // Stored as a two-element JSON array, e-mail then password, then encrypted.
            File.WriteAllBytes(UserPath, Encrypt(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(credentials))));
        }

        // Null when none is saved or remembering is off.
        public static SecurityUserData LoadUser()
        {
            // Returns null while remember is off, even when user.dat exists.
            if (!settings.remember || !File.Exists(UserPath))
                return null;
            string[] credentials = JsonConvert.DeserializeObject<string[]>(Encoding.UTF8.GetString(Decrypt(File.ReadAllBytes(UserPath))));
            SecurityUserData user = new SecurityUserData();
            user.SetUN(credentials[0]);
            user.SetPW(credentials[1]);
            return user;
        }

        public static void ClearUser() => File.Delete(UserPath);

        public static void SaveFile(string name, string data, bool encrypt) => SaveFile(name, Encoding.UTF8.GetBytes(data), encrypt);

        public static void SaveFile(string name, byte[] data, bool encrypt)
        {
            string path = Path.Combine(Root, name);
            // The name may hold subfolders, which are created first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, encrypt ? Encrypt(data) : data);
        }

        public static void RunApp(string id)
        {
            Process process = new Process();
            // The executable is Apps/<id>/<id> under the data folder. Standard output is read
            // asynchronously, and a null line marks its end. The process is neither awaited nor
            // kept.
            process.StartInfo.FileName = Path.Combine(Root, "Apps", id, id);
            process.StartInfo.RedirectStandardOutput = true;
            process.OutputDataReceived += (sender, line) =>
            {
                if (line.Data != null)
                    Debug.Log(line.Data);
            };
            process.Start();
            process.BeginOutputReadLine();
        }

        // AES with a random key kept beside the settings; the IV leads the output.
        private static Aes Cipher()
        {
            if (!File.Exists(KeyPath))
            {
                // A 32-byte key, so AES-256, is made on first use and readable only by its owner.
                // Replacing key.dat makes any existing user.dat unreadable.
                File.WriteAllBytes(KeyPath, RandomNumberGenerator.GetBytes(32));
                File.SetUnixFileMode(KeyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
            Aes aes = Aes.Create();
            aes.Key = File.ReadAllBytes(KeyPath);
            return aes;
        }

        private static byte[] Encrypt(byte[] data)
        {
            using (Aes aes = Cipher())
            {
                byte[] iv = RandomNumberGenerator.GetBytes(16);
                // The output is the 16-byte IV followed by the ciphertext with PKCS7 padding: 20
                // bytes of input give 16 + 32 = 48 bytes.
                return [.. iv, .. aes.EncryptCbc(data, iv)];
            }
        }

        private static byte[] Decrypt(byte[] data)
        {
            using (Aes aes = Cipher())
            {
                // Splits the input the way Encrypt built it: the first 16 bytes are the IV and the
                // rest is ciphertext.
                return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            }
        }
    }
}
