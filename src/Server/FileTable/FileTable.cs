/*
 * Keeps a table of content files offered to clients, keyed by path and by MD5 hash. Register
 * queues each new path for hashing on the thread pool and counts it in inProgressHashing; every
 * reader first calls WaitForLoading, which polls until that count is back to zero. SendTable sends
 * clients the type, hash and path of every stored file, and SendDifference answers a client's list
 * of wanted hashes by sending each distinct one through SendFile.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using System.IO;
using Welremex;
using Shared;
using System.Threading;

namespace Server.FileTable
{
    [ModLoader.ModManager]
    public static class FileTable
    {
        /// <summary>
        /// Filled only by LoadHashed after a file is read; a registered path that doesn't exist or
        /// fails to load never appears here.
        /// </summary>
        public static Welremex.Collections.Threadsafe.ThreadedDictionary<string, HashedFile> StoredFilesByPath = new Welremex.Collections.Threadsafe.ThreadedDictionary<string, HashedFile>(16);
        public static Welremex.Collections.Threadsafe.ThreadedDictionary<string, HashedFile> StoredFilesByHash = new Welremex.Collections.Threadsafe.ThreadedDictionary<string, HashedFile>(16);
        public static Welremex.Collections.Threadsafe.ThreadedHashSet<string> RegisteredPaths = new Welremex.Collections.Threadsafe.ThreadedHashSet<string>(16);

        public static bool IsDoneLoading
        {
            get
            {
                return inProgressHashing == 0;
            }
        }

        private static int inProgressHashing = 0;

        /// <summary>
        /// Only the first registration of a path starts hashing; duplicates are ignored. The
        /// counter goes up before queueing, so IsDoneLoading cannot read 0 too early. A new path
        /// drops the built table, so the next send includes it.
        /// </summary>
        public static void Register(string relativeFilePath, ECachedFileType type)
        {
            if (RegisteredPaths.Add(relativeFilePath))
            {
                package = null;
                Interlocked.Increment(ref inProgressHashing);
                ThreadPool.QueueUserWorkItem((object obj) =>
                {
                    LoadHashed(relativeFilePath, type);
                });
            }
        }

        public static void WaitForLoading()
        {
            // Polls every 25 ms and writes a log line on each poll until the counter reaches zero.
            while(inProgressHashing > 0)
            {
                Log.Write("Waiting for FileTable loading {0} files...", inProgressHashing);
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a path that was never stored, which includes registered
        /// files that were missing on disk.
        /// </summary>
        public static HashedFile GetFileByPath(string path)
        {
            WaitForLoading();

            HashedFile file;
            if (StoredFilesByPath.TryGetValue(path, out file))
                return file;
            else
                throw new KeyNotFoundException();
        }

        /// <summary>
        /// The table is built on the first send after loading is done, and again after a new
        /// file was registered.
        /// </summary>
        static byte[] package;

        public static void SendTable(Players.Player player)
        {
            WaitForLoading();
            if (package == null)
            {
                // Layout: ushort message type, int32 file count, then per file a type byte, the
                // hash string and the path.
                using (ByteBuilder builder = ByteBuilder.Get())
                {
                    builder.Write((ushort)General.Networking.ClientMessageType.ReceiveCacheTable);
                    builder.Write(StoredFilesByHash.Count);
                    StoredFilesByHash.ForeachValue((HashedFile file) =>
                    {
                        builder.Write((byte)file.fileType);
                        builder.Write(file.hashString);
                        builder.Write(file.path);
                    });
                    package = builder.ToArray();
                }
            }

            NetworkWrapper.Send(package, player, NetworkMessageReliability.ReliableWithBuffering);
        }

        /// <summary>
        /// An unknown hash is logged and nothing is sent; totalPackets is handed to
        /// HashedFile.SendTo unchanged.
        /// </summary>
        public static void SendFile(Players.Player player, string hash, int totalPackets = 0)
        {
            WaitForLoading();

            HashedFile file;
            if (StoredFilesByHash.TryGetValue(hash, out file))
                file.SendTo(player, totalPackets);
            else
                Log.WriteError("Got request for hash {0}, did not have it loaded.", hash);
        }

        public static void SendDifference(Players.Player player, ByteReader reader)
        {
            WaitForLoading();

            //format: int32 amount, [string hash], 
            int count = reader.ReadS32();            
            // A negative count is rejected before allocation, and the capacity below is capped at
            // the number of stored files, so a large claimed count cannot size the list.
            if (count < 0)
            {
                Log.WriteError("Got file request with invalid count {0}.", count);
                return;
            }
            List<string> hashes = new List<string>(System.Math.Min(count, StoredFilesByHash.Count));
            HashSet<string> requested = new HashSet<string>();
            int totalPackets = 0;

            for(int i = 0; i < count; i++)
            {
                string hash = reader.ReadString();
                // Duplicate hashes in the request are skipped, so each file is sent and counted
                // once. Example: a request of a, b, a with a = 3 packets and b = 2 yields two
                // sends, each given a total of 5.
                if (!requested.Add(hash))
                    continue;
                hashes.Add(hash);
                HashedFile file;
                if(StoredFilesByHash.TryGetValue(hash, out file))
                {
                    // Unknown hashes add nothing to the total but are still passed to SendFile,
                    // which logs them.
                    totalPackets += file.PacketCount;
                }
            }

            for (int i = 0; i < hashes.Count; i++)
            {
                SendFile(player, hashes[i], totalPackets);
            }
        }

        /// <summary>
        /// Hashes the file contents followed by the UTF-8 path, so identical files at different
        /// paths get different hashes. The buffer kept in HashedFile is the file contents only.
        /// </summary>
        private static void LoadHashed(string path, ECachedFileType type)
        {
            try
            {
                // A missing file only gets a warning; nothing is stored, and the finally block
                // still lowers the counter.
                if (File.Exists(path))
                    using (MD5 md5 = MD5.Create())
                    {
                        byte[] all = null;

                        using (var streamRead = File.OpenRead(path))
                        {
                            byte[] pathNameBytes = System.Text.Encoding.UTF8.GetBytes(path);
                            int length = (int)streamRead.Length;
                            all = new byte[length + pathNameBytes.Length];
                            // The path bytes are placed after the file data, and the read loop
                            // fills only the first length bytes.
                            Buffer.BlockCopy(pathNameBytes, 0, all, length, pathNameBytes.Length);

                            int read = 0;
                            int pos = 0;
                            // Read may return fewer bytes than asked, so it loops until length
                            // bytes are in or the stream ends.
                            while ((read = streamRead.Read(all, pos, length - pos)) > 0)
                            {
                                pos += read;
                            }
                        }

                        byte[] hash = md5.ComputeHash(all);
                        // Drops the trailing path bytes, leaving exactly the file data kept in
                        // HashedFile.
                        Array.Resize(ref all, all.Length - System.Text.Encoding.UTF8.GetByteCount(path));

                        HashedFile hashedFile = new HashedFile(path, all, hash, type);

                        StoredFilesByPath.Add(path, hashedFile);
                        StoredFilesByHash.Add(hashedFile.hashString, hashedFile);
                    }
                else
                    Log.WriteWarning("Registered file does not exist: ({0}) {1}", type, path);
            }
            catch(Exception e)
            {
                Log.WriteException(e);
            }
            finally
            {
                // Runs for success, a missing file and an exception alike, so WaitForLoading
                // cannot spin forever on a failed load.
                Interlocked.Decrement(ref inProgressHashing);
            }
        }
    }
}
