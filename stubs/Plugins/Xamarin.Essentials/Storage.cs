// Stand-in for Xamarin.Essentials: Preferences, SecureStorage, FilePicker and Permissions.
// Host-facing: FilePicker.Files is the queue of local file paths that the user "picks": PickAsync takes the next one
// (none queued: the user cancelled, null). Preferences persist in preferences.txt in the app's data folder
// (<LocalApplicationData>/FendaFen), the secure storage in securestorage.txt beside it. This head grants the permissions the app asks for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object sync = new object();

        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendaFen", "preferences.txt");

        public static void Set(string key, string value) => Write(FilePath, key, value);

        // One "key=value" line per value, both escaped.
        internal static Dictionary<string, string> Read(string path)
        {
            var values = new Dictionary<string, string>();
            if (File.Exists(path))
                foreach (var line in File.ReadAllLines(path).Where(l => l.Contains('=')))
                    values[Uri.UnescapeDataString(line.Substring(0, line.IndexOf('=')))] = Uri.UnescapeDataString(line.Substring(line.IndexOf('=') + 1));
            return values;
        }

        internal static void Write(string path, string key, string value)
        {
            lock (sync)
            {
                var values = Read(path);
                values[key] = value ?? "";
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllLines(path, values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            }
        }
    }

    // The device's key store: here a file of its own in the app's data folder, apart from its preferences and properties.
    public static class SecureStorage
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendaFen", "securestorage.txt");

        public static Task SetAsync(string key, string value)
        {
            Preferences.Write(FilePath, key, value);
            return Task.CompletedTask;
        }

        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Read(FilePath).TryGetValue(key, out var value) ? value : null);
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;
        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        public static readonly ConcurrentQueue<string> Files = new ConcurrentQueue<string>();

        public static Task<FileResult> PickAsync() =>
            Task.FromResult(Files.TryDequeue(out var path) ? new FileResult(Path.GetFullPath(path)) : null);
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }

        public class Camera : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }
}
