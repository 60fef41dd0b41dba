/*
 * Shows a debug overlay of numeric stats and scrolling graphs that any code can feed through
 * static calls. Start builds one Text per NumberType and one label plus one Graph clone per
 * GraphType. Callers push values with SetStat or IncrementStat, or bracket work with StartGraph
 * and StopGraph. Each Update gathers the pushed values, rewrites only the number texts that
 * changed, and adds one column to every graph. All shared state lives in static arrays indexed by
 * enum value.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

public class DebugStats : MonoBehaviour
{
  public GameObject graphPrototype;
  private static Font textFont;
  private static DebugStats instance;
  /// <summary>
  /// Sum of the template heights added in Start. With 13 NumberType and 6 GraphType members it is
  /// 13 * 13 + 6 * 63 = 547 pixels.
  /// </summary>
  private static int desiredHeight;

  private void Start()
  {
    instance = this;
    textFont = Font.CreateDynamicFontFromOSFont("Arial", 14);

    desiredHeight = 0;

    desiredHeight += numberCount * 13; //template height of text in pixels
    //create number items
    for (int i = 0; i < numberCount; i++)
    {
      GameObject go = new GameObject();
      go.transform.SetParent(transform);
      Text text = go.AddComponent<Text>();
      text.supportRichText = false;
      text.text = string.Format("{0} = {1}", (NumberType)i, 0);
      text.font = textFont;
      numberItems[i] = text;
    }

    desiredHeight += graphCount * 63; //template height of graph in pixels
    //create graph items
    for (int i = 0; i < graphCount; i++)
    {
      // StartGraph or StopGraph may already have created the stopwatches, and those are kept.
      if (graphWatches[i] == null) graphWatches[i] = new Stopwatch();

      GameObject go = new GameObject();
      go.transform.SetParent(transform);
      Text text = go.AddComponent<Text>();
      text.text = string.Format("Graph: {0}", (GraphType)i);
      text.font = textFont;
      GameObject raw = Instantiate(graphPrototype, transform);
      raw.SetActive(true);
      graphItems[i] = raw.GetComponent<Graph>();
    }
    Destroy(graphPrototype);

    // Until this is set, StartGraph and StopGraph ignore calls. IsRunning starts from whether the
    // overlay is active.
    IsInitialized = true;
    IsRunning = gameObject.activeSelf;
  }

  public static void Toggle()
  {
    if (instance == null)
    {
      GameObject go = GameObject.Find("InGameMenu");
      // The true argument lets the search find the component on an inactive object.
      if (go != null) instance = go.GetComponentInChildren<DebugStats>(true);
    }

    if (instance != null)
    {
      instance.gameObject.SetActive(!instance.gameObject.activeSelf);
      // Keeps IsRunning in step, so SetStat and IncrementStat ignore calls while the overlay is
      // hidden and Update is not running.
      DebugStats.IsRunning = instance.gameObject.activeSelf;
    }
  }

  //stats update every frame for 2 variables
  public static long frameTicks = 10000;
  private static readonly Stopwatch frameTimer = new Stopwatch();
  static bool IsRunning = false;
  static bool IsInitialized = false;
  static private readonly int graphCount = Enum.GetValues(typeof(GraphType)).Length;
  static private readonly Graph[] graphItems = new Graph[graphCount];
  static private readonly bool[] graphUpdatable = new bool[graphCount];
  static private readonly double[] graphValue = new double[graphCount];
  static private readonly Stopwatch[] graphWatches = new Stopwatch[graphCount];
  static private readonly int numberCount = Enum.GetValues(typeof(NumberType)).Length;
  static private readonly Text[] numberItems = new Text[numberCount];
  static private readonly bool[] numberValueChanged = new bool[numberCount];
  static private readonly double[] numberValue = new double[numberCount];

  private void Update()
  {
    IsRunning = true;
    DebugStats.frameTimer.Stop();
    // frameTimer is restarted at the end of each Update, so this is the time from the end of the
    // previous Update to the start of this one. On the first Update the timer never ran, so this
    // is 0 and the stopwatch branch below is skipped.
    DebugStats.frameTicks = DebugStats.frameTimer.ElapsedTicks;
    //update number variables
    SetStat(NumberType.ReceivedBytes, General.Networking.Statistics.NetworkStatistics.BytesReceived);
    SetStat(NumberType.SendBytes, General.Networking.Statistics.NetworkStatistics.BytesSent);
    // Bytes divided by 1024 * 1024 give megabytes, so 52428800 bytes shows as 50.
    SetStat(NumberType.MonoMemoryUsedMB, System.GC.GetTotalMemory(false) / (1024.0 * 1024.0));
    //update graph variables that are done elsewhere
    SetStat(GraphType.FrameTime, DebugStats.frameTicks / 10000.0 / 100.0);

    for (int i = 0; i < numberCount; i++)
    {
      if (numberValueChanged[i])
      {
        numberItems[i].text = string.Format("{0} = {1}", (NumberType)i, numberValue[i]);
        numberValueChanged[i] = false;
      }
    }
    for (int i = 0; i < graphCount; i++)
    {
      if (graphUpdatable[i]) //SetStat was used
      {
        graphItems[i].AddValue(graphValue[i]);
        graphUpdatable[i] = false;
      }
      else if (DebugStats.frameTicks > 0) //Use a stopwatch, measure the time relative to frame time.
      {
        // StartGraph and StopGraph take this same lock, so stop, read, reset and restart happen as
        // one step against them. A watch that was running is restarted, so its measurement carries
        // into the next frame.
        Stopwatch w = graphWatches[i];
        long time;
        lock (w)
        {
          bool wasRunning = w.IsRunning;
          w.Stop();
          time = w.ElapsedTicks;
          w.Reset();
          if (wasRunning) w.Start();
        }
        // The value is watch time over frame time, so 5000 ticks in a 20000 tick frame plots 0.25.
        // Graph clamps the value to the 0 to 1 range.
        graphItems[i].AddValue(time / (double)DebugStats.frameTicks);
      }
    }
    DebugStats.frameTimer.Reset();
    DebugStats.frameTimer.Start();
  }

  public static void SetStat(GraphType t, double value)
  {
    if (!IsRunning) return;
    int i = (int)t;
    // Every value sets the flag, an unchanged one too, so Update plots it and not the stopwatch.
    graphUpdatable[i] = true;
    graphValue[i] = value;
  }
  public static void StartGraph(GraphType t)
  {
    int i = (int)t;
    // A call that comes before Start creates all the stopwatches at once.
    if (graphWatches[i] == null)
    {
      for (int j = 0; j < graphWatches.Length; j++)
        graphWatches[j] = new Stopwatch();
    }
    if (!IsInitialized) return;
    lock (graphWatches[i]) graphWatches[i].Start();
  }

  public static void StopGraph(GraphType t)
  {
    int i = (int)t;
    if (graphWatches[i] == null)
    {
      for (int j = 0; j < graphWatches.Length; j++)
        graphWatches[j] = new Stopwatch();
    }
    if (!IsInitialized) return;
    lock (graphWatches[i]) graphWatches[i].Stop();
  }

  public static void IncrementStat(NumberType t)
  {
    if (!IsRunning) return;
    int i = (int)t;
    // Each call adds one, and the next Update rewrites the text.
    numberValue[i]++;
    numberValueChanged[i] = true;
  }
  public static void SetStat(NumberType t, double value)
  {
    if (!IsRunning) return;
    int i = (int)t;
    // Rounding to two decimals turns 3.14159 into 3.14, and a value equal to the stored one does
    // not mark the text for rewriting.
    value = Math.Round(value, 2, MidpointRounding.AwayFromZero);
    if (numberValue[i] != value)
    {
      numberValueChanged[i] = true;
      numberValue[i] = value;
    }
  }
  /// <summary>
  /// Values index arrays sized by the member count, so they must stay sequential from 0.
  /// </summary>
  public enum GraphType: int
  {
    FrameTime,
    UnityThread,
    Scripts,
    ChunkManager,
    ChunkQueue,
    AIGeneration
  }

  public enum NumberType: int
  {
    ReceivedBytes,
    SendBytes,
    PositionX,
    PositionY,
    PositionZ,
    ChunkUpdatesQueued,
    DayTime,
    MonoMemoryUsedMB,
    ChunkRequestsPending,
    ActiveChunksUpdating,
    AIJobs,
    ActiveChunks,
    PlayerCount
  }
}
