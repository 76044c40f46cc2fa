// Stand-in for Plugin.Media (Xam.Plugin.Media): the camera.
// Host-facing: CrossMedia.Photos is the queue of local image files that the camera "shoots". TakePhotoAsync takes the
// next one and stores a copy in the app's pictures folder (<LocalApplicationData>/FendaFen/Pictures/<Directory>/<Name>,
// numbered when the name is taken), as the camera app would; with none queued the user cancelled: null.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static readonly ConcurrentQueue<string> Photos = new ConcurrentQueue<string>();

        public static IMedia Current { get; } = new Camera();

        sealed class Camera : IMedia
        {
            static readonly object sync = new object();

            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (!Photos.TryDequeue(out var photo)) return Task.FromResult<MediaFile>(null);
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FendaFen", "Pictures",
                    Path.GetFileName(options?.Directory ?? ""));
                var name = Path.GetFileName(string.IsNullOrEmpty(options?.Name) ? Path.GetFileName(photo) : options.Name);
                Directory.CreateDirectory(folder);
                lock (sync)
                {
                    var path = Path.Combine(folder, name);
                    for (int i = 1; File.Exists(path); i++)
                        path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
                    File.Copy(photo, path);
                    return Task.FromResult(new MediaFile(path));
                }
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        // A new stream over the stored photo on each call.
        public Stream GetStream() => File.OpenRead(Path);
    }
}
