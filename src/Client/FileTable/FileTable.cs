/*
 * Keeps the client's set of server-supplied files, each indexed by content hash and by game path.
 * ReInitialize receives the server's list, starts loading every file already in the local disk
 * cache, and replies with the hashes the server must send. Those files arrive in parts through
 * ReceiveFilePart, are written to the cache and then loaded. Bytes are read on a worker thread,
 * textures and audio become Unity assets on the main thread, and counters track progress for
 * IsDone. Other code reads results with TryGetByPath, and everything is destroyed when the main
 * menu loads.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Threading;

using Scenes.ConnectionScreen;

using Welremex;
using Welremex.Collections.Threadsafe;
using Welremex.Threading;
using UnityEngine;
using Shared;

namespace Client.FileTable
{
    [ModLoader.ModManager]
    public static class FileTable
    {
        /// <summary>
        /// Counts of files still being read from disk, files still awaited from the server, and
        /// files fully loaded; the first two are changed with Interlocked because worker threads
        /// decrement them.
        /// </summary>
        private static int loadingFromDisk;
        private static int loadingFromServer;
        private static int completed;

        public static int LoadingFromDisk { get { return loadingFromDisk; } }
        public static int LoadingFromServer { get { return loadingFromServer; } }
        public static int Completed { get { return completed; } }
        public static int TotalToLoad { get { return storedDataByHash.Count; } }
        /// <summary>
        /// True once every listed file has run its completion step; with an empty table it holds at
        /// once.
        /// </summary>
        public static bool IsDone { get { return completed == storedDataByHash.Count; } }

        /// <summary>
        /// Both dictionaries point at the same CachedFile objects.
        /// </summary>
        private static ThreadedDictionary<string, CachedFile> storedDataByHash = new ThreadedDictionary<string, CachedFile>(16);
        private static ThreadedDictionary<string, CachedFile> storedDataByPath = new ThreadedDictionary<string, CachedFile>(16);

        /// <summary>
        /// Wire layout is an S32 count, then for each file a U8 type, a hash string and a path
        /// string.
        /// </summary>
        public static void ReInitialize(ByteReader reader)
        {
            int count = reader.ReadS32();
            Log.Write("Received {0} hashes...", count);

            List<string> needFiles = new List<string>();

            for (int i = 0; i < count; i++)
            {
                ECachedFileType type = (ECachedFileType)reader.ReadU8();
                string hash = reader.ReadString();
                string path = reader.ReadString();

                CachedFile file = new CachedFile(hash, path, type);
                // StartLoading returns true only when the cache file exists and a disk load has
                // been started.
                if (file.StartLoading())
                {
                    Interlocked.Increment(ref loadingFromDisk);
                }
                else
                {
                    Interlocked.Increment(ref loadingFromServer);
                    needFiles.Add(file.hash);
                }

                storedDataByHash.Add(file.hash, file);
                storedDataByPath.Add(file.path, file);
            }

            // The reply carries the message type, the count and each missing hash, and is sent
            // reliably.
            using (ByteBuilder builder = ByteBuilder.Get())
            {
                builder.Write((ushort)General.Networking.ServerMessageType.ClientFileTableDifference);

                builder.Write(needFiles.Count);
                Log.Write("Sending {0} hashes back", needFiles.Count);
                for (int i = 0; i < needFiles.Count; i++)
                {
                    builder.Write(needFiles[i]);
                }

                ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.Reliable);
            }
        }

        /// <summary>
        /// Returns true as soon as the path is listed, even while loading is still running, so the
        /// value can be null. Asking for byte[] gives the raw bytes; any other type gives the
        /// converted asset.
        /// </summary>
        public static bool TryGetByPath<T>(string path, out T data)
        {
            CachedFile file;
            if (storedDataByPath.TryGetValue(path, out file))
            {
                data = file.GetAs<T>();
                return true;
            }
            data = default(T);
            return false;
        }

        /// <summary>
        /// Removes the entry from both indexes and leaves its asset untouched.
        /// </summary>
        public static void DiscardByPath(string path)
        {
            CachedFile file;
            if (storedDataByPath.TryGetValue(path, out file))
            {
                storedDataByPath.Remove(path);
                storedDataByHash.Remove(file.hash);
            }
        }

        /// <summary>
        /// Each part restarts the connection timeout and advances the connection screen's packet
        /// count; after the hash is read, parts for unknown hashes are ignored.
        /// </summary>
        public static void ReceiveFilePart(ByteReader reader)
        {
            ConnectionScreenManager.RestartTimeout();
            int totalPackets = reader.ReadS32();
            ConnectionScreenManager.TotalPackets = totalPackets;
            ConnectionScreenManager.ReceivedPackets++;
            string hashcode = reader.ReadString();
            CachedFile file;
            if (storedDataByHash.TryGetValue(hashcode, out file))
            {
                file.SetDataFromNetworkPartial(reader);
            }
        }

        [ModLoader.ModCallback(ModLoader.EModCallbackType.OnMainMenuLoaded, "welremex.client.clearfiletable")]
        static void ClearTable()
        {
            loadingFromDisk = 0;
            loadingFromServer = 0;
            completed = 0;
            // Destroys each file's asset before the dictionaries are replaced, so assets from the
            // previous session are released.
            storedDataByHash.ForeachValue(file =>
            {
                file.OnDestroy();
            });
            storedDataByHash = new ThreadedDictionary<string, CachedFile>(16);
            storedDataByPath = new ThreadedDictionary<string, CachedFile>(16);
        }

        private class CachedFile: IEquatable<CachedFile>
        {
            public string hash;
            public string path;
            public byte[] data;
            public ECachedFileType type;
            public object asset;

            /// <summary>
            /// Payload size of one network part, 32 KiB; part n begins at byte n * 32768.
            /// </summary>
            const int MaxPacketSize = 32 * 1024;

            public CachedFile(string hash, string path, ECachedFileType type)
            {
                this.hash = hash;
                this.type = type;
                this.path = path;
                this.data = null;
            }

            /// <summary>
            /// Builds gamedata/cache/&lt;first two hash characters&gt;/&lt;next 30 characters&gt;.
            /// The hash therefore needs at least 32 characters or Substring throws, and any
            /// characters past 32 are ignored. A hash whose resolved path falls outside the cache
            /// root is rejected with InvalidDataException.
            /// </summary>
            public string CachePath
            {
                get
                {
                    string cachePath = string.Format("gamedata{0}cache{0}{1}{0}{2}", Path.DirectorySeparatorChar, hash.Substring(0, 2), hash.Substring(2, 30));
                    string cacheRoot = Path.GetFullPath(string.Format("gamedata{0}cache{0}", Path.DirectorySeparatorChar));
                    if (!Path.GetFullPath(cachePath).StartsWith(cacheRoot, StringComparison.Ordinal))
                    {
                        throw new InvalidDataException("Invalid file hash: " + hash);
                    }
                    return cachePath;
                }
            }

            /// <summary>
            /// A byte[] request always returns the raw buffer. Every other T is a direct cast of
            /// the asset, which throws InvalidCastException if the asset has another type.
            /// </summary>
            public T GetAs<T>()
            {
                if (typeof(T) == typeof(byte[]))
                {
                    return (T)((object)data);
                }
                switch (type)
                {
                    case ECachedFileType.BlockTextureLinear:
                    case ECachedFileType.BlockTextureGamma:
                    case ECachedFileType.Icon:
                    case ECachedFileType.NPCTextureLinear:
                    case ECachedFileType.NPCTextureGamma:
                    case ECachedFileType.WaterTexture:
                    case ECachedFileType.MonsterTextureLinear:
                    case ECachedFileType.MonsterTextureGamma:
                    case ECachedFileType.Audio:
                        return (T)this.asset;
                    default:
                        return (T)this.asset;
                }
            }

            /// <summary>
            /// Destroys the Unity object behind the asset for these types, then blanks every field;
            /// LoadAudio checks for the null path to notice that this happened while it was
            /// waiting.
            /// </summary>
            public void OnDestroy()
            {
                switch (type)
                {
                    case ECachedFileType.BlockTextureLinear:
                    case ECachedFileType.BlockTextureGamma:
                    case ECachedFileType.Icon:
                    case ECachedFileType.NPCTextureLinear:
                    case ECachedFileType.NPCTextureGamma:
                    case ECachedFileType.WaterTexture:
                    case ECachedFileType.Mesh:
                    case ECachedFileType.Audio:
                    case ECachedFileType.MonsterTextureLinear:
                    case ECachedFileType.MonsterTextureGamma:
                        UnityEngine.Object.Destroy((UnityEngine.Object)this.asset);
                        break;
                }
                hash = null;
                path = null;
                asset = null;
                data = null;
                type = ECachedFileType.Invalid;
            }

            public bool Equals(CachedFile other)
            {
                return hash == other.hash;
            }

            /// <summary>
            /// Audio goes through a coroutine on the main thread; other types are read on a thread
            /// pool task.
            /// </summary>
            public bool StartLoading()
            {
                if (File.Exists(CachePath))
                {
                    if (type == ECachedFileType.Audio)
                    {
                        GameManager.Instance.StartCoroutine(LoadAudio(true));
                    }
                    else
                    {
                        System.Threading.Tasks.Task.Run(LoadAsyncDisk);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Part 0 carries the total length after its id and allocates the buffer, so it must
            /// arrive before any other part. Example: 70000 bytes come as parts 0, 1 and 2. Part 2
            /// starts at 65536 and copies min(32768, 4464) = 4464 bytes, and since 65536 + 32768
            /// &gt;= 70000 it starts the cache write. Completion is judged by the part index, not
            /// by how many parts have arrived.
            /// </summary>
            public void SetDataFromNetworkPartial(ByteReader reader)
            {
                int packetID = reader.ReadS32();
                if (packetID == 0)
                {
                    data = new byte[reader.ReadS32()];
                }

                int offset = packetID * MaxPacketSize;
                int length = Welremex.Math.Min(MaxPacketSize, data.Length - offset);

                reader.ReadBytes(data, offset, length);

                if (offset + MaxPacketSize >= data.Length)
                {
                    System.Threading.Tasks.Task.Run(LoadAsyncNetwork);
                }
            }

            IEnumerator LoadAudio(bool fromDisk)
            {
                data = null;
                // The clip is read back from the cache file through a file URI built from the
                // current directory and CachePath.
                using (WWW www = new WWW("file://" + new System.Uri(Path.Combine(System.Environment.CurrentDirectory, CachePath)).AbsolutePath))
                {
                    yield return www;
                    // A null path means the table was cleared during the wait, so no clip is
                    // created and no counter changes.
                    if (path != null)
                    {
                        var clip = www.GetAudioClipCompressed(true, AudioType.OGGVORBIS);

                        clip.name = path;
                        asset = clip;
                        if (fromDisk)
                        {
                            Interlocked.Decrement(ref loadingFromDisk);
                        }
                        else
                        {
                            Interlocked.Decrement(ref loadingFromServer);
                        }
                        completed++;
                    }
                }
            }

            /// <summary>
            /// Runs on a worker thread. The completion step is posted to the main thread even when
            /// reading fails, so the file still counts as completed, with data left null.
            /// </summary>
            void LoadAsyncDisk()
            {
                try
                {
                    data = File.ReadAllBytes(CachePath);
                    ConnectionScreenManager.RestartTimeout();
                }
                catch (Exception e)
                {
                    Log.WriteException(e);
                }
                finally
                {
                    ThreadManager.InvokeOnMainThread(OnCompletedData);
                    Interlocked.Decrement(ref loadingFromDisk);
                }
            }

            /// <summary>
            /// Writes the received bytes to the cache before loading. Audio then reloads from that
            /// file through LoadAudio, which also decrements loadingFromServer.
            /// </summary>
            void LoadAsyncNetwork()
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(CachePath));
                    File.WriteAllBytes(CachePath, data);
                    ConnectionScreenManager.RestartTimeout();
                }
                finally
                {
                    if (type == ECachedFileType.Audio)
                    {
                        ThreadManager.InvokeOnMainThread(delegate () { GameManager.Instance.StartCoroutine(LoadAudio(false)); });
                    }
                    else
                    {
                        ThreadManager.InvokeOnMainThread(OnCompletedData);
                        Interlocked.Decrement(ref loadingFromServer);
                    }
                }
            }

            /// <summary>
            /// Runs on the main thread, where a Texture2D may be created. Types without a case keep
            /// their bytes in data, and completed is raised for every type.
            /// </summary>
            void OnCompletedData()
            {
                switch (type)
                {
                    case ECachedFileType.BlockTextureLinear:
                        LoadAsBlockTexture(true);
                        break;
                    case ECachedFileType.BlockTextureGamma:
                        LoadAsBlockTexture(false);
                        break;
                    case ECachedFileType.Icon:
                        LoadAsIcon();
                        break;
                    case ECachedFileType.NPCTextureLinear:
                        LoadAsNPCTexture(true, false);
                        break;
                    case ECachedFileType.NPCTextureGamma:
                        LoadAsNPCTexture(false, false);
                        break;
                    case ECachedFileType.MonsterTextureLinear:
                        LoadAsNPCTexture(true, true);
                        break;
                    case ECachedFileType.MonsterTextureGamma:
                        LoadAsNPCTexture(false, true);
                        break;
                }
                completed++;
            }

            void LoadAsBlockTexture(bool linear)
            {
                // The 256 x 256 size is only a starting size; LoadImage resizes the texture to the
                // decoded image, keeps mipmaps, and leaves it readable.
                Texture2D texture = new Texture2D(256, 256, TextureFormat.ARGB32, true, linear);
                texture.name = path;
                texture.wrapMode = TextureWrapMode.Repeat;
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 16;
                texture.LoadImage(data, false);
                asset = texture;
                // The raw bytes are released once converted, so GetAs<byte[]> returns null
                // afterwards.
                data = null;
            }

            void LoadAsIcon()
            {
                Texture2D texture = new Texture2D(1, 1, TextureFormat.RGB24, false, false);
                // Icons have no mipmaps, and LoadImage makes them non-readable.
                texture.LoadImage(data, true);
                texture.name = string.Format("icon {0}", path);
                texture.wrapMode = TextureWrapMode.Clamp;
                asset = texture;
                data = null;
            }

            void LoadAsNPCTexture(bool linear, bool compressed)
            {
                Texture2D texture = new Texture2D(1, 1, TextureFormat.RGB24, true, linear);
                texture.wrapMode = TextureWrapMode.Repeat;
                texture.filterMode = FilterMode.Trilinear;
                texture.anisoLevel = 16;
                // The compressed path decodes, compresses at high quality and uploads with
                // Apply(false, true), which leaves the texture non-readable; the other path has
                // LoadImage mark it non-readable directly.
                if (compressed)
                {
                    texture.LoadImage(data);
                    texture.Compress(true);
                    texture.Apply(false, true);
                }
                else
                {
                    texture.LoadImage(data, true);
                }

                asset = texture;
                data = null;
            }
        }
    }
}
