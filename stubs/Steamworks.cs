// Stand-in for the Facepunch.Steamworks package and the Steam client: its Steam is the folder in STEAM_WORKSHOP.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Data;
using Steamworks.Ugc;

namespace Steamworks
{
    public static class SteamClient
    {
        internal static string Root;
        internal static uint AppId;

        /// <summary>
        /// The asyncCallbacks argument is ignored in this stub.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks)
        {
            string root = Environment.GetEnvironmentVariable("STEAM_WORKSHOP");
            if (!Directory.Exists(root))
            {
                throw new Exception("no workshop folder in STEAM_WORKSHOP");
            }
            Root = root;
            AppId = appid;
        }

        /// <summary>
        /// Shutdown does nothing in this stub, unlike Facepunch.Steamworks, which closes the Steam
        /// API connection.
        /// </summary>
        public static void Shutdown()
        {
        }
    }

    public static class SteamUGC
    {
        internal static string Folder(PublishedFileId fileId)
        {
            return Path.Combine(SteamClient.Root, fileId.Value.ToString());
        }

        public static Task<Item?> QueryFileAsync(PublishedFileId fileId)
        {
            Item? item = Directory.Exists(Folder(fileId)) ? new Item { Id = fileId } : null;
            return Task.FromResult(item);
        }

        /// <summary>
        /// updateDelayMs is ignored here. Progress is reported after each file is copied, not
        /// polled on a timer as in Facepunch.Steamworks.
        /// </summary>
        public static async Task<bool> DownloadAsync(PublishedFileId fileId, Action<float> progress, int updateDelayMs, CancellationToken ct)
        {
            await Task.Yield();
            string source = Folder(fileId);
            if (!Directory.Exists(source))
            {
                return false;
            }
            string target = Path.Combine(SteamClient.Root, "content", SteamClient.AppId.ToString(), fileId.Value.ToString());
            FileInfo[] files = new DirectoryInfo(source).GetFiles("*", SearchOption.AllDirectories);
            long total = files.Sum(f => f.Length), copied = 0;
            foreach (FileInfo file in files)
            {
                if (ct.IsCancellationRequested)
                {
                    return false;
                }
                string path = Path.Combine(target, Path.GetRelativePath(source, file.FullName));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                file.CopyTo(path, true);
                copied += file.Length;
                progress(total == 0 ? 1f : (float)copied / total);
            }
            return true;
        }
    }
}

namespace Steamworks.Data
{
    public struct PublishedFileId
    {
        public ulong Value;
    }
}

namespace Steamworks.Ugc
{
    public struct Item
    {
        internal PublishedFileId Id;

        public Task<bool> Subscribe()
        {
            File.AppendAllText(Path.Combine(SteamClient.Root, "subscribed.txt"), Id.Value + Environment.NewLine);
            return Task.FromResult(true);
        }
    }
}
