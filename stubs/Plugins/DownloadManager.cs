// Stands in for Plugin.DownloadManager (NuGet Xam.Plugins.DownloadManager, not served here): Start fetches
// the file's URL in the background into a downloads folder and prints where it was saved.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; set; } = new DownloadManagerImplementation();
    }

    public class DownloadManagerImplementation : IDownloadManager
    {
        static readonly HttpClient client = new HttpClient();

        public string Folder { get; set; } = Path.Combine(Path.GetTempPath(), "Download");

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFile { Url = url, Status = DownloadFileStatus.INITIALIZED };
        }

        /// <summary>
        /// mobileNetworkAllowed is ignored here, so every download runs; in the plugin, passing
        /// false keeps the download off mobile data.
        /// </summary>
        public void Start(IDownloadFile file, bool mobileNetworkAllowed = true)
        {
            var download = (DownloadFile)file;
            download.Status = DownloadFileStatus.RUNNING;
            Task.Run(async () =>
            {
                try
                {
                    var bytes = await client.GetByteArrayAsync(download.Url);
                    Directory.CreateDirectory(Folder);
                    download.DestinationPath = Path.Combine(Folder, Path.GetFileName(new Uri(download.Url).LocalPath));
                    File.WriteAllBytes(download.DestinationPath, bytes);
                    download.Status = DownloadFileStatus.COMPLETED;
                    Console.WriteLine($"[download] {download.Url} saved to {download.DestinationPath}");
                }
                catch (Exception ex)
                {
                    download.Status = DownloadFileStatus.FAILED;
                    Console.WriteLine($"[download] {download.Url} failed: {ex.Message}");
                }
            });
        }
    }

    public class DownloadFile : IDownloadFile
    {
        public string Url { get; set; }

        public DownloadFileStatus Status { get; set; }

        public string DestinationPath { get; set; }
    }
}

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        RUNNING,
        COMPLETED,
        FAILED
    }

    /// <summary>
    /// The plugin's IDownloadFile raises PropertyChanged as Status changes; this one does not, so a
    /// caller must read Status again to see a download end.
    /// </summary>
    public interface IDownloadFile
    {
        string Url { get; }

        DownloadFileStatus Status { get; }
    }

    public interface IDownloadManager
    {
        IDownloadFile CreateDownloadFile(string url);

        void Start(IDownloadFile file, bool mobileNetworkAllowed = true);
    }
}
