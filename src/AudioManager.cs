/*
 * Plays the game's sounds through a Unity audio mixer and keeps all sound state in static fields.
 * Initialize reads a JSON config into named clip collections and a table that maps a time and
 * biome pair to a collection, then builds the ambient controller on the player body's object.
 * Update, run each frame, reapplies saved volumes when their version changes, fades the ambient
 * players and turns block loops on or off by distance to the player. One-shot sounds borrow an
 * AudioSource from a queue and return it just after the clip ends, while loops use a separate list
 * of idle sources. GetGroup reads Instance, so Start must have run before anything plays or the
 * ambient controller is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welremex;
using UnityEngine;
using Client.FileTable;
using static ModLoader;
using UnityEngine.Audio;
using UnityEngine.UI;
using Welremex.Threading;
using Vector3Int = Welremex.Vector3Int;

[ModLoader.ModManager]
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in the inspector on the scene instance; static code reaches these only through Instance,
    /// mostly via GetGroup.
    /// </summary>
    [SerializeField]
    private AudioMixer mixerRoot;
    [SerializeField]
    private AudioMixerGroup groupMaster;
    [SerializeField]
    private AudioMixerGroup groupAmbientLoop;
    [SerializeField]
    private AudioMixerGroup groupEffects;
    [SerializeField]
    private AudioMixerGroup groupIngame;
    [SerializeField]
    private AudioMixerGroup groupMenu;
    [SerializeField]
    private AudioMixerGroup groupBlockEditing;
    [SerializeField]
    private AudioMixerGroup groupCombat;
    [SerializeField]
    private AudioMixerGroup groupBlockLoop;
    [SerializeField]
    private AudioMixerGroup groupWaterEffects;
    /// <summary>
    /// PlayRandomMenuBrowseclip picks one of these at random each time it is called.
    /// </summary>
    [SerializeField]
    private List<AudioClip> menuBrowseClips;

    /// <summary>
    /// Idle looping sources, taken by LoopSource.GetAudioSource and refilled by ReturnAudioSource;
    /// kept apart from the one-shot queue.
    /// </summary>
    private static readonly List<AudioSource> loopAudioSources = new List<AudioSource>();

    /// <summary>
    /// Holds one tracker per loop type name, which Loop finds by linear search.
    /// </summary>
    private static readonly List<LoopTypeTracker> loopSourceTrackers = new List<LoopTypeTracker>();

    /// <summary>
    /// Idle one-shot sources; entries whose objects were destroyed are skipped when dequeued.
    /// </summary>
    private static readonly Queue<AudioSource> pooledSources = new Queue<AudioSource>();

    /// <summary>
    /// Keyed by the config's clipCollectionName, so a later entry with the same name replaces the
    /// earlier collection.
    /// </summary>
    private static readonly Dictionary<string, AudioCollection> clipCollections = new Dictionary<string, AudioCollection>();

    /// <summary>
    /// Each key pairs a DayTime value, stored as int, with a biome name; the value is the name of a
    /// collection in clipCollections.
    /// </summary>
    private static readonly Dictionary<KeyValuePair<int, string>, string> biomeClipMapping = new Dictionary<KeyValuePair<int, string>, string>();

    private static GameObject ambientRoot;

    private static AudioManager Instance;
    
    private static Transform pooledParent;

    private static AmbientAudioController ambientAudio;

    /// <summary>
    /// Starts at -1, so the first Update after Start applies the saved volumes unless the saved
    /// version is also -1.
    /// </summary>
    private int appliedAudioSettingsVersion = -1;

    private void Start()
    {
        // Update, GetGroup, SetUnderWaterWeight and PlayRandomMenuBrowseclip all read this field.
        Instance = this;
    }

    /// <summary>
    /// Expects a JSON array with one entry per collection. Only the biome table is cleared here, so
    /// collections from an earlier call survive unless an entry of the same name replaces them.
    /// </summary>
    public static void Initialize(ByteReader reader)
    {
        Welremex.JSON.JSONNode node = reader.ReadJSON();
        biomeClipMapping.Clear();
        foreach (Welremex.JSON.JSONNode item in node.LoopArray())
        {
            try
            {
                // The collection is registered before its files are read, so an entry whose files
                // all fail still exists but yields a wrapper without a clip.
                AudioCollection collection = new AudioCollection();
                string clipCollectionName = item["clipCollectionName"].GetAs<string>();
                // An exception later in this entry skips only the rest of it; this collection
                // stays registered with whatever clips were added before.
                clipCollections[clipCollectionName] = collection;
                Welremex.JSON.JSONNode ambientBiomes;
                if (item.TryGetChild("ambientBiomes", out ambientBiomes))
                {
                    foreach (Welremex.JSON.JSONNode biome in ambientBiomes.LoopArray())
                    {
                        // For example, time 1 (Day) with a biome "X" points that pair at this
                        // collection; a later entry naming the same pair overwrites it.
                        biomeClipMapping[new KeyValuePair<int, string>(biome.GetAs<int>("time"), biome.GetAs<string>("biome"))] = clipCollectionName;
                    }
                }
                foreach (Welremex.JSON.JSONNode file in item["fileList"].LoopArray())
                {
                    string path = file.GetAs<string>("path");
                    AudioClip clip;
                    if (FileTable.TryGetByPath<AudioClip>(path, out clip))
                    {
                        ClipWrapper wrapper = new ClipWrapper();
                        wrapper.Clip = clip;
                        // Fields missing from a file entry fall back to volume 1, 3D, no spread
                        // and the Master group.
                        file.TryGetAsOrDefault<float>("volume", out wrapper.Volume, 1f);
                        file.TryGetAsOrDefault<bool>("isThreeD", out wrapper.IsThreeD, true);
                        file.TryGetAsOrDefault<bool>("shouldSpread", out wrapper.ShouldSpread, false);
                        file.TryGetAsOrDefault<GroupType>("audioGroup", out wrapper.Group, GroupType.Master);
                        collection.AddClip(wrapper);
                    }
                    else
                    {
                        Log.WriteError("Non loaded audio clip: {0}", path);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteException("Exception in parsing audio config file", e);
            }
        }

        ambientRoot = PlayerBody.Instance.gameObject;

        // The controller picks one random clip per biome mapping when it is built, so it has to be
        // created after the loop has filled biomeClipMapping.
        ambientAudio = new AmbientAudioController();
    }

    public static void Update()
    {
        // The mixer parameters are rewritten only when the saved VolumeVersion differs from the
        // last one applied. TorchThreshold is set 35 below TorchVolume, so a TorchVolume of -10
        // gives -45.
        if (Instance != null && Instance.appliedAudioSettingsVersion != SavedVariables.Get.VolumeVersion)
        {
            Instance.mixerRoot.SetFloat("MasterVolume", SavedVariables.Get.MasterVolume);
            Instance.mixerRoot.SetFloat("EffectsVolume", SavedVariables.Get.EffectsVolume);
            Instance.mixerRoot.SetFloat("TorchVolume", SavedVariables.Get.TorchVolume);
            Instance.mixerRoot.SetFloat("TorchThreshold", SavedVariables.Get.TorchVolume - 35);
            Instance.mixerRoot.SetFloat("AmbientVolume", SavedVariables.Get.AmbientVolume);
            Instance.mixerRoot.SetFloat("MenuVolume", SavedVariables.Get.MenuVolume);
            Instance.appliedAudioSettingsVersion = SavedVariables.Get.VolumeVersion;
        }

        // Unity's null check also holds for a destroyed player object; in that case the ambient
        // controller is dropped and loop trackers are not checked this frame.
        if (ambientRoot == null)
        {
            ambientAudio = null;
            return;
        }

        if (ambientAudio != null)
        {
            ambientAudio.UpdateVolumes();
        }

        // Loop positions are compared with this integer position, the same type that Loop
        // registers.
        Vector3Int playerPosition = new Vector3Int(PlayerBody.PositionReal);
        for (int i = 0; i < loopSourceTrackers.Count; i++)
        {
            loopSourceTrackers[i].CheckSources(playerPosition);
        }
    }

    /// <summary>
    /// Reads a network message made of a position and then a collection name, and plays it at
    /// volume 0.7.
    /// </summary>
    public static void Play(ByteReader data)
    {
        Play(data.ReadVector3Single(), data.ReadString(), 0.7f);
    }

    /// <summary>
    /// Plays at full volume at real position zero, which Play converts through FloatingOrigin like
    /// any other position.
    /// </summary>
    public static void Play(string type)
    {
        Play(Vector3.zero, type, 1);
    }

    public static void Play(Vector3 pos, string clipCollection, float volume = 1f)
    {
        AudioCollection collection;
        
        if (clipCollections.TryGetValue(clipCollection, out collection))
        {
            Play(pos, collection, volume);
        }
        else
        {
            Log.WriteError("Attempted to play audio type: {0}, but do not have such audio.", clipCollection);
        }
    }

    public static void PlayRandomMenuBrowseclip()
    {
        // The menu source keeps the clip's 2D setting and sits at the world origin.
        AudioClip clip = Instance.menuBrowseClips[Welremex.Random.Next(0, Instance.menuBrowseClips.Count)];
        AudioSource source = GetSource(GroupType.Menu, false, false);
        source.transform.position = Vector3.zero;
        source.PlayOneShot(clip);

        // The source is queued for reuse 0.1 s after the clip's length. It is not stopped, because
        // the clip has finished by then.
        ThreadManager.InvokeOnMainThread(() => ReturnSource(source), (double)clip.length + 0.1f);
    }

    public static void SetBiomes(ByteReader b)
    {
        if (ambientAudio != null)
        {
            ambientAudio.ProcessMessage(b);
        }
    }

    /// <summary>
    /// A weight of 0 gives a cutoff of 22000, 1 gives 0 and 0.5 gives 11000. The weight is not
    /// clamped.
    /// </summary>
    public static void SetUnderWaterWeight(float weight)
    {
        Instance.mixerRoot.SetFloat("IngameLowPassCutOff", 22000*(1f - weight));
    }

    /// <summary>
    /// Runs when the main menu loads. It clears the config data only, leaving the loop trackers,
    /// the source pools and the ambient controller in place.
    /// </summary>
    [ModLoader.ModCallback(EModCallbackType.OnMainMenuLoaded, "welremex.client.clearaudiomanager")]
    private static void Clear()
    {
        clipCollections.Clear();
        biomeClipMapping.Clear();
    }

    /// <summary>
    /// Holds the clips of one named collection; every play picks one of them at random.
    /// </summary>
    private class AudioCollection
    {
        private readonly List<ClipWrapper> clips = new List<ClipWrapper>(1);

        public void AddClip(ClipWrapper c)
        {
            clips.Add(c);
        }

        public ClipWrapper GetRandomClip()
        {
            // An empty collection, whose files all failed to load, gives a wrapper without a clip.
            return clips.Count == 0 ? default(ClipWrapper) : clips[UnityEngine.Random.Range(0, clips.Count)];
        }
    }

    /// <summary>
    /// Converts the real position to floating-origin coordinates and sets a custom rolloff audible
    /// from 0.5 to 24 units, then returns the source after the clip ends.
    /// </summary>
    private static void Play(Vector3 pos, AudioCollection collection, float volume = 1f)
    {
        ClipWrapper wrapper = collection.GetRandomClip();
        if (wrapper.Clip == null)
        {
            Log.WriteWarning("Tried to play null clip of group {0}", wrapper.Group.ToString());
            return;
        }

        AudioSource source = GetSource(wrapper.Group, wrapper.IsThreeD, wrapper.ShouldSpread);
        source.transform.position = FloatingOrigin.RealToFake(pos);
        source.rolloffMode = AudioRolloffMode.Custom;
        source.minDistance = 0.5f;
        source.maxDistance = 24;
        source.PlayOneShot(wrapper.Clip, wrapper.Volume * volume);

        ThreadManager.InvokeOnMainThread(() => ReturnSource(source), (double)wrapper.Clip.length + 0.1f);
    }

    /// <summary>
    /// Registers a looping sound of a type at a block position, attached to a GameObject. A second
    /// registration of the same position in a type is ignored, and sources are only created later
    /// by Update when the player is close.
    /// </summary>
    public static void Loop(Vector3Int position, string type, GameObject attachTo, float volume = 1f)
    {
        for (int i = 0; i < loopSourceTrackers.Count; i++)
        {
            if (loopSourceTrackers[i].LoopType == type)
            {
                // The list indexer returns a copy of the struct, but Register only adds to the
                // shared Sources list, so the change is kept.
                loopSourceTrackers[i].Register(position, attachTo, volume);
                return;
            }
        }

        LoopTypeTracker tracker = new LoopTypeTracker();
        tracker.LoopType = type;
        tracker.Sources = new List<LoopSource>();
        tracker.Register(position, attachTo, volume);
        loopSourceTrackers.Add(tracker);
    }

    /// <summary>
    /// Maps a GroupType to the inspector-assigned mixer group. None, or an unknown value, returns
    /// null, which sends the source's output past the mixer.
    /// </summary>
    private static AudioMixerGroup GetGroup(GroupType group)
    {
        switch (group)
        {
            case GroupType.Master:
                return Instance.groupMaster;
            case GroupType.Ingame:
                return Instance.groupIngame;
            case GroupType.AmbientLoop:
                return Instance.groupAmbientLoop;
            case GroupType.Effects:
                return Instance.groupEffects;
            case GroupType.Menu:
                return Instance.groupMenu;
            case GroupType.BlockEditing:
                return Instance.groupBlockEditing;
            case GroupType.Combat:
                return Instance.groupCombat;
            case GroupType.BlockLoop:
                return Instance.groupBlockLoop;
            case GroupType.WaterEffects:
                return Instance.groupWaterEffects;
            case GroupType.None:
                return null;
            default:
                Log.WriteError("Unexpected audiomixer type {0}", group);
                return null;
        }
    }

    /// <summary>
    /// Stored by value in loopSourceTrackers; its Sources list is a reference, so copies share it.
    /// </summary>
    private struct LoopTypeTracker
    {
        public string LoopType;

        public List<LoopSource> Sources;

        public void Register(Vector3Int location, GameObject obj, float volume)
        {
            for (int i = 0; i < Sources.Count; i++)
            {
                if (Sources[i].position == location)
                {
                    return;
                }
            }

            LoopSource source = new LoopSource();
            source.gameObject = obj;
            source.position = location;
            source.volume = volume;
            Sources.Add(source);
        }

        /// <summary>
        /// Walks the sources, removing entries whose GameObject is destroyed. Because LoopSource is
        /// a struct and the indexer gives a copy, the copy is written back whenever CheckEnabled
        /// changed it.
        /// </summary>
        public void CheckSources(Vector3Int playerPosition)
        {
            for (int i = 0; i < Sources.Count;)
            {
                LoopSource source = Sources[i];
                // A destroyed GameObject also takes any source parented under it, so only the
                // entry needs removing here.
                if (source.gameObject == null)
                {
                    Sources.RemoveAt(i);
                    continue;
                }

                if (source.CheckEnabled(LoopType, playerPosition))
                {
                    Sources[i] = source;
                }
                i++;
            }
        }
    }

    private struct LoopSource
    {
        public GameObject gameObject;

        public AudioSource source;

        public Vector3Int position;

        public float volume;

        public bool CheckEnabled(string type, Vector3Int playerPosition)
        {
            // Plays only within a squared distance below 100. An offset of (6,8,0) gives 100 and
            // stays off, while (6,7,0) gives 85 and plays.
            bool shouldPlay = (playerPosition - position).SqrMagnitudeLong < 100;
            // Acts only when the state changes and returns true so the caller stores the updated
            // copy.
            if ((source != null) != shouldPlay)
            {
                if (shouldPlay)
                {
                    // This can return null when the type has no clip, in which case the next check
                    // tries again.
                    source = GetAudioSource(type, gameObject, volume);
                }
                else
                {
                    ReturnAudioSource(source);
                    source = null;
                }
                return true;
            }
            return false;
        }

        private static AudioSource GetAudioSource(string type, GameObject obj, float volume)
        {
            AudioSource source = null;
            // Takes the first pooled source that is not destroyed, discarding destroyed ones ahead
            // of it.
            for (int i = 0; i < loopAudioSources.Count; )
            {
                if (loopAudioSources[i] == null)
                {
                    loopAudioSources.RemoveAt(i);
                    continue;
                }
                else
                {
                    source = loopAudioSources[i]; 
                    loopAudioSources.RemoveAt(i);
                }
                break;
            }

            if (source == null)
            {
                GameObject nObj = new GameObject();
                // The parent is created here if missing so that a later ReturnAudioSource has
                // somewhere to put the source.
                if (pooledParent == null)
                {
                    pooledParent = new GameObject().transform;
                }
                source = nObj.AddComponent<AudioSource>();
            }

            // Each source is parented to the loop's object at its local origin, so the sound
            // follows that object.
            source.transform.SetParent(obj.transform);
            source.transform.localPosition = Vector3.zero;

            // A loop type that was never loaded, or whose files all failed to load, has no clip; its
            // source goes back to the pool and nothing plays.
            AudioCollection collection;
            ClipWrapper wrapper = clipCollections.TryGetValue(type, out collection) ? collection.GetRandomClip() : default(ClipWrapper);
            if (wrapper.Clip == null)
            {
                ReturnAudioSource(source);
                return null;
            }
            source.rolloffMode = AudioRolloffMode.Custom;
            source.maxDistance = 8f;
            source.minDistance = 2f;
            source.loop = true;

            source.outputAudioMixerGroup = GetGroup(wrapper.Group);
            source.spread = wrapper.ShouldSpread ? 180f : 0f;
            source.spatialBlend = wrapper.IsThreeD ? 1f : 0f;
            source.volume = wrapper.Volume * volume;
            source.clip = wrapper.Clip;
            // A random start time keeps loops of the same type from sounding in step.
            source.time = UnityEngine.Random.Range(0, wrapper.Clip.length);
            source.Play();

            return source;
        }

        /// <summary>
        /// Stops the source and moves it under the pool parent for reuse; a null source is ignored.
        /// </summary>
        private static void ReturnAudioSource(AudioSource source)
        {
            if (source != null)
            {
                source.Stop();
                source.transform.SetParent(pooledParent);
                source.transform.localPosition = Vector3.zero;
                loopAudioSources.Add(source);
            }
        }
    }

    /// <summary>
    /// Holds the per-clip settings from the config. The default value has a null Clip, which
    /// callers treat as "nothing to play".
    /// </summary>
    private struct ClipWrapper
    {
        public AudioClip Clip;

        public float Volume;

        public GroupType Group;

        public bool IsThreeD;

        public bool ShouldSpread;
    }

    /// <summary>
    /// Keeps one ambient player per time and biome key. Server messages set the desired volume of
    /// each player, and any player a message leaves out is faded to zero.
    /// </summary>
    private class AmbientAudioController
    {
        private Dictionary<KeyValuePair<int, string>, AmbientAudioPlayer> playersDict = new Dictionary<KeyValuePair<int, string>, AmbientAudioPlayer>();

        private List<AmbientAudioPlayer> playersList = new List<AmbientAudioPlayer>();

        public AmbientAudioController()
        {
            foreach (KeyValuePair<KeyValuePair<int, string>, string> mapping in biomeClipMapping)
            {
                RegisterClip(mapping.Key.Key, mapping.Key.Value, AudioManager.clipCollections[mapping.Value].GetRandomClip());
            }
        }

        public void RegisterClip(int time, string biome, ClipWrapper clip)
        {
            AmbientAudioPlayer player;
            KeyValuePair<int, string> key = new KeyValuePair<int, string>(time, biome);
            // Only the first registration for a key creates a player. Later registrations for that
            // key are ignored, and so is one without a clip.
            if (clip.Clip != null && !playersDict.TryGetValue(key, out player))
            {
                // For biome "X" and time 1 the object is named "AmbientX1".
                player = new AmbientAudioPlayer(string.Format("Ambient{0}{1}", biome, time), clip);
                playersDict[key] = player;
                playersList.Add(player);
            }
        }

        /// <summary>
        /// Reads a day flag, a byte count (at most 255) and that many biome name and volume pairs.
        /// It then runs CheckActive so that players absent from this message aim for zero.
        /// </summary>
        public void ProcessMessage(ByteReader reader)
        {
            bool isDay = reader.ReadBool();
            byte count = reader.ReadU8();
            for (int i = 0; i < count; i++)
            {
                SetVolume(isDay ? (int)DayTime.Day : (int)DayTime.Night, reader.ReadString(), reader.ReadF32());
            }

            for (int i = 0; i < playersList.Count; i++)
            {
                playersList[i].CheckActive();
            }
        }

        public void UpdateVolumes()
        {
            for (int i = 0; i < playersList.Count; i++)
            {
                playersList[i].UpdateVolume();
            }
        }

        /// <summary>
        /// Tries the exact time first and falls back to the DayAndNight key, so a night message for
        /// a biome that only has a DayAndNight (3) player still sets it.
        /// </summary>
        private void SetVolume(int time, string biome, float volume)
        {
            AmbientAudioPlayer player;
            if (playersDict.TryGetValue(new KeyValuePair<int, string>(time, biome), out player))
            {
                player.DesiredVolume = volume;
            }
            else if (playersDict.TryGetValue(new KeyValuePair<int, string>((int)DayTime.DayAndNight, biome), out player))
            {
                player.DesiredVolume = volume;
            }
        }

        /// <summary>
        /// Moves an ambient looping source's volume toward a desired value a little each frame and
        /// scales it by the clip's configured volume.
        /// </summary>
        private class AmbientAudioPlayer
        {
            private const float VOLUME_DIFF_TOLERANCE = 0.005f;

            private const float DELTA_TIME_MULTIPLIER_LERP = 0.5f;

            private const float VOLUME_MIN_CUTOFF = 0.005f;

            private AudioSource audioSource;

            private ClipWrapper clipWrapper;

            private float currentVolume;

            private float desiredVolume;

            public float DesiredVolume
            {
                private get
                {
                    return desiredVolume;
                }
                set
                {
                    IsUpdated = true;
                    desiredVolume = value;
                }
            }

            public bool IsUpdated
            {
                private get; set;
            }

            public AmbientAudioPlayer(string name, ClipWrapper clipWrapper)
            {
                this.clipWrapper = clipWrapper;

                GameObject sourceObject = new GameObject(name);
                this.audioSource = sourceObject.AddComponent<AudioSource>();
                this.audioSource.transform.SetParent(AudioManager.ambientRoot.transform);
                this.audioSource.transform.localPosition = Vector3.zero;

                this.audioSource.outputAudioMixerGroup = AudioManager.GetGroup(clipWrapper.Group);
                this.audioSource.spread = clipWrapper.ShouldSpread ? 180 : 0;
                this.audioSource.spatialBlend = clipWrapper.IsThreeD ? 1 : 0;
                this.audioSource.loop = true;
                this.audioSource.clip = clipWrapper.Clip;
                this.audioSource.time = UnityEngine.Random.Range(0, clipWrapper.Clip.length); // randomize where in the sound we play through as negible risk replaying same sound 
            }

            public void UpdateVolume()
            {
                if (!this.audioSource.isPlaying)
                {
                    this.audioSource.Play();
                }

                // Within 0.005 the volume stops easing; below the cutoff the player is silenced
                // and stopped, otherwise the desired value is applied directly.
                if (Welremex.Math.Abs(desiredVolume - currentVolume) < VOLUME_DIFF_TOLERANCE)
                {
                    if (desiredVolume < VOLUME_MIN_CUTOFF)
                    {
                        currentVolume = 0;
                        audioSource.volume = 0;
                        audioSource.Stop();
                    }
                    else
                    {
                        audioSource.volume = desiredVolume * clipWrapper.Volume;
                    }
                }
                else
                {
                    // Moves by a fraction of 0.5 × deltaTime of the remaining gap; at 60 fps that
                    // is about 0.8%, so a rise from 0 to 1 first reaches about 0.008.
                    currentVolume = Welremex.Math.Lerp(currentVolume, desiredVolume, DELTA_TIME_MULTIPLIER_LERP * UnityEngine.Time.deltaTime);
                    audioSource.volume = currentVolume * clipWrapper.Volume;
                }
                
            }

            /// <summary>
            /// Zeroes the target of any player not set since the last message, then clears the flag
            /// for the next one.
            /// </summary>
            public void CheckActive()
            {
                if (!IsUpdated)
                {
                    desiredVolume = 0;
                }
                IsUpdated = false;
            }
        }
        
    }

    /// <summary>
    /// Flag values; DayAndNight is 3 and serves as the fallback key in SetVolume.
    /// </summary>
    [Flags]
    enum DayTime
    {
        Invalid = 0,
        Day = 1,
        Night = 2,
        DayAndNight = Day | Night
    }

    /// <summary>
    /// Parsed from each file's "audioGroup" config field and mapped to a mixer group by GetGroup.
    /// </summary>
    public enum GroupType
    {
        None,
        Master,
        Ingame,
        Effects,
        Menu,
        AmbientLoop,
        BlockEditing,
        Combat,
        BlockLoop,
        WaterEffects,
    }

    /// <summary>
    /// The source is not reset here; GetSource overwrites group, blend and spread, and callers set
    /// the position again.
    /// </summary>
    private static void ReturnSource(AudioSource source)
    {
        pooledSources.Enqueue(source);
    }

    private static AudioSource GetSource(GroupType group, bool isThreeD, bool shouldSpread)
    {
        AudioSource source = GetSourceFromPool();
        source.outputAudioMixerGroup = GetGroup(group);
        source.spatialBlend = isThreeD ? 1 : 0;
        source.spread = shouldSpread ? 180f : 0f;
        return source;
    }

    /// <summary>
    /// Dequeues until it finds a source that is not destroyed. If none is left, it makes a new one
    /// under pooledParent.
    /// </summary>
    private static AudioSource GetSourceFromPool()
    {
        AudioSource s;
        while (pooledSources.Count > 0)
        {
            s = pooledSources.Dequeue();
            if (s != null)
            {
                return s;
            }
        }
        GameObject nObj = new GameObject();
        if (pooledParent == null)
        {
            pooledParent = new GameObject().transform;
        }
        nObj.transform.SetParent(pooledParent);
        s = nObj.AddComponent<AudioSource>();
        return s;
    }
}
