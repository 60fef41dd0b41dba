/*
 * Shows log lines on screen, fed from static queues. The static LogAsync methods only enqueue
 * messages, so callers need no instance of the component. Each Update drains both queues and
 * spreads the lines over a pool of Text children used as a ring buffer. The pool is sized from the
 * screen height and rebuilt when the height changes.
 */
using System;
using System.Collections.Generic;
using Welremex;
using Welremex.Collections.Threadsafe;
using UnityEngine;
using UnityEngine.UI;

public class ServerLog : MonoBehaviour
{

    public static void LogAsyncMessage(LogMessage message)
    {
        StringsToLog.Enqueue(message);
    }

    public static void LogAsyncExceptionMessage(LogExceptionMessage message)
    {
        StringsToLogExceptions.Enqueue(message);
    }

    [SerializeField]
    Font font;

    [SerializeField]
    VerticalLayoutGroup layoutGroup;

    readonly List<Text> LogChildren = new List<Text>();
    /// <summary>
    /// Ring position for the next line. It always points at the slot holding the dashed separator,
    /// which marks where the newest output ends.
    /// </summary>
    int nextLogIndex;
    int lastScreenHeight = 0;

    public void Update()
    {
        int screenHeight = Screen.height - 30;
        if (lastScreenHeight != screenHeight)
        {
            lastScreenHeight = screenHeight;
            int lineCount = screenHeight / 14;

            //remove logchildren above max size
            while (LogChildren.Count > lineCount)
            {
                UnityEngine.Object.Destroy(LogChildren[nextLogIndex].gameObject);
                LogChildren.RemoveAt(nextLogIndex);
                nextLogIndex--;
                if (nextLogIndex < 0)
                    nextLogIndex = LogChildren.Count - 1;
            }
            //add new empty logchildren below current size
            while (LogChildren.Count < lineCount)
            {
                GameObject go = new GameObject();

                go.transform.SetParent(this.transform);
                Text text = go.AddComponent<Text>();
                text.verticalOverflow = VerticalWrapMode.Overflow;
                text.horizontalOverflow = HorizontalWrapMode.Overflow;
                text.raycastTarget = false;
                text.color = Color.white;
                text.font = this.font;
                LogChildren.Add(text);
            }
        }


        // Errors and warnings are wrapped in rich-text color tags before being split into lines.
        // Plain logs pass through unchanged.
        while (StringsToLog.Count > 0)
        {
            LogMessage next = StringsToLog.Dequeue();
            string coloredText = null;
            switch (next.type)
            {
                case LogType.Error:
                    coloredText = String.Format("<color=#ff0000ff>{0}</color>", next.payload);
                    break;
                case LogType.Warning:
                    coloredText = String.Format("<color=#ff6347ff>{0}</color>", next.payload);
                    break;
                case LogType.Log:
                    coloredText = next.payload;
                    break;
            }
            AddText(coloredText);
        }

        while (StringsToLogExceptions.Count > 0)
        {
            LogExceptionMessage next = StringsToLogExceptions.Dequeue();
            // The exception goes after a line break, so AddText shows it on its own lines below
            // the colored payload.
            AddText(String.Format("<color=#ff0000ff>{0}</color>\n{1}", next.payload, next.exception));
        }
    }

    static readonly char[] splits = new char[] { '\n' };
    /// <summary>
    /// Splits on line breaks and drops empty entries, so blank lines in a message never use up a
    /// slot.
    /// </summary>
    void AddText(string multiline)
    {
        if (multiline.Contains("\n"))
        {
            string[] lines = multiline.Split(splits, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                this.AddLine(lines[i]);
            }
        }
        else
        {
            this.AddLine(multiline);
        }
    }

    /// <summary>
    /// Overwrites the current slot, advances with wraparound, and stamps the separator into the
    /// following slot. The oldest visible line is overwritten first.
    /// </summary>
    void AddLine(string line)
    {
        if (String.IsNullOrEmpty(line))
            return;
        Text text = this.LogChildren[nextLogIndex];
        text.text = line;
        nextLogIndex++;
        if (nextLogIndex == LogChildren.Count)
            nextLogIndex = 0;
        this.LogChildren[nextLogIndex].text = "--------------";
    }

	/// <summary>
	/// Shared by all instances and filled from the static methods. Only Update empties them.
	/// </summary>
	static readonly ThreadedQueue<LogMessage> StringsToLog = new ThreadedQueue<LogMessage>(32);
	static readonly ThreadedQueue<LogExceptionMessage> StringsToLogExceptions = new ThreadedQueue<LogExceptionMessage>(32);
}
