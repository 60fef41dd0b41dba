/*
 * Loads every translation.json under gamedata/localization on thread-pool workers, one JSON tree
 * per locale folder. After the world loads, it waits for all of them, turns each tree into a
 * ready-to-send network message, and discards the trees. Locale requests from clients then send
 * those cached bytes, or en-US if the locale is missing.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using Welremex;
using Welremex.Collections.Threadsafe;
using Welremex.JSON;
using static ModLoader;
using Shared;

namespace Server.Localization
{
    [ModLoader.ModManager]
    public static class Localization
    {
        /// <summary>
        /// Written concurrently by the loader threads, so it uses the thread-safe dictionary.
        /// </summary>
        public static ThreadedDictionary<string, JSONNode> LoadedTranslation = new ThreadedDictionary<string, JSONNode>(16);
        public static Dictionary<string, byte[]> TranslationPackages = new Dictionary<string, byte[]>();
        /// <summary>
        /// Counts loads that have not finished. It is changed only through Interlocked.
        /// </summary>
        private static int QueuedToLoad = 0;

        public static void LocaleRequest(Players.Player player, Welremex.ByteReader reader)
        {
            LocaleRequest(player, reader.ReadString());
        }

        public static void LocaleRequest(Players.Player player, string locale)
        {
            byte[] data;
            // Falls back to en-US. If neither exists, only an error is logged and the player gets
            // nothing.
            if (!TranslationPackages.TryGetValue(locale, out data) && !TranslationPackages.TryGetValue("en-US", out data))
            {
                Welremex.Log.WriteError("Could not find {0} or en-US locale, check files.", locale);
                return;
            }
            NetworkWrapper.Send(data, player, NetworkMessageReliability.ReliableWithBuffering);
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterSelectedWorld, "welremex.server.localization.startload")]
        private static void StartLoadingLocales()
        {
            var files = System.IO.Directory.GetFiles("gamedata/localization/", "*.json", SearchOption.AllDirectories);

            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                if (file.EndsWith("translation.json"))
                {
                    Interlocked.Increment(ref QueuedToLoad);
                    // Backslashes become forward slashes so the path looks the same on every
                    // platform.
                    System.Threading.ThreadPool.QueueUserWorkItem(obj => StartLoadJSON(file.Replace('\\', '/')));
                }
            }
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterWorldLoad, "welremex.server.localization.waitforloading")]
        private static void WaitForLoading()
        {
            // Polls every 10 ms until each queued load has finished or failed.
            while (QueuedToLoad > 0)
            {
                Thread.Sleep(10);
            }
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.AfterWorldLoad, "welremex.server.localization.convert")]
        [ModLoader.ModCallbackDependsOn("welremex.server.localization.waitforloading")]
        static void Convert()
        {
            using (ByteBuilder bb = ByteBuilder.Get())
            {
                foreach (var key in LoadedTranslation.KeysAsList)
                {
                    JSONNode node;
                    LoadedTranslation.TryGetValue(key, out node);

                    bb.Write((ushort)General.Networking.ClientMessageType.ReceiveLocalization);
                    bb.Write(key);
                    bb.Write(node);

                    // Each package is a complete message: the message type, the locale name, then
                    // the JSON.
                    TranslationPackages[key] = bb.ToArray();

                    bb.Reset();
                }
            }

            // Loaded trees are released after conversion; a later load fills a new table.
            LoadedTranslation = new ThreadedDictionary<string, JSONNode>(16);
        }

        static void StartLoadJSON(string path)
        {
            try
            {
                // The locale name is the parent folder:
                // gamedata/localization/en-US/translation.json gives "en-US". Two files in the
                // same folder both use that name.
                string name = new System.IO.FileInfo(path).Directory.Name;
                LoadedTranslation.Add(name, JSON.Deserialize(path));
            }
            catch (Exception e)
            {
                Log.WriteException("Exception loading localization file {0}", e, path);
            }
            finally
            {
                // Runs even when loading fails, so WaitForLoading cannot wait forever.
                Interlocked.Decrement(ref QueuedToLoad);
            }
        }
    }
}
