/*
 * Command-line helper that initialises the Steam client, subscribes to the workshop item named by
 * a numeric id and, unless the command is "subscribe", downloads it. Results go to the calling
 * process as prefixed lines: "progress:", "done" and "subscribed" on standard output, "info:" and
 * "error:" on standard error. Every failure exits with code 1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Steamworks;
using Steamworks.Data;
using Steamworks.Ugc;

class Program
{
    static async Task Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("error:Usage: steam_helper.exe <download|subscribe> <fileId>");
            Environment.Exit(1);
        }

        string command = args[0];
        // Ids that are non-numeric, negative or beyond the ulong range stop the process here.
        if (!ulong.TryParse(args[1], out ulong workshopIdUlong))
        {
            Console.Error.WriteLine("error:Invalid fileId");
            Environment.Exit(1);
        }

        // Инициализация (AppId 221100 = RimWorld)
        try
        {
            SteamClient.Init(221100, true);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("error:Steam not running: " + ex.Message);
            Environment.Exit(1);
        }

        PublishedFileId fileId = new PublishedFileId() { Value = workshopIdUlong };

        try
        {
            // Запрашиваем информацию об объекте
            Item? item = await SteamUGC.QueryFileAsync(fileId);
            // A failed or unresolved subscription is only fatal for "subscribe"; any other command
            // still goes on to the download.
            if (item.HasValue && await item.Value.Subscribe())
            {
                Console.Error.WriteLine("info:Subscribed");
            }
            else if (command == "subscribe")
            {
                throw new Exception("Subscribe failed");
            }

            // Если была команда только подписки — выходим
            if (command == "subscribe")
            {
                Console.WriteLine("subscribed");
                Console.Out.Flush();
                SteamClient.Shutdown();
                Environment.Exit(0);
            }


            // Загрузка
            // Делегат для прогресса
            float lastPct = -1f;
            void OnProgress(float progress)
            {
                // Facepunch.Steamworks отдаёт progress как 0.0 .. 1.0
                float pct = progress * 100f;
                // Progress lines are throttled to steps of at least half a percent. Starting from
                // -1, the first call always prints; after printing 30.0, a value of 30.4 is
                // skipped and 30.5 prints. 100 always prints.
                if (pct - lastPct >= 0.5f || pct >= 100f)
                {
                    Console.WriteLine($"progress:{pct:F1}");
                    Console.Out.Flush();
                    lastPct = pct;
                }
            }

            // The token cancels the download after 60 minutes, which ends in either the failure
            // branch or the catch.
            using var ctSource = new CancellationTokenSource(TimeSpan.FromMinutes(60));
            bool result = await SteamUGC.DownloadAsync(fileId, OnProgress, 500, ctSource.Token);

            if (result)
            {
                Console.WriteLine("done");
                Console.Out.Flush();
            }
            else
            {
                Console.Error.WriteLine("error:Download failed or timed out");
                Environment.Exit(1);
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("error:" + ex.Message);
            Environment.Exit(1);
        }
        finally
        {
            SteamClient.Shutdown();
        }
    }
}
