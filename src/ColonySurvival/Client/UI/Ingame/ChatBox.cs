/*
 * Shows the in-game chat log, which appears when a line arrives and hides after a few idle
 * seconds, and provides the field for typing chat. Incoming lines go through the static AddText
 * methods into pooled Text objects. Update recycles the oldest line when the layout grows too tall
 * and hides the box when it is idle. TrySetPopupState opens the box for typing, and OnSubmit sends
 * the line and closes the box through the in-game menu. disabledFrame records the frame the box
 * closed, so that key press can be recognised elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
    public class ChatBox : Popup
    {
        const int height = 226;
        const float timeTillFade = 6f;

        /// <summary>
        /// Resolved lazily from the in-game menu, and the search includes inactive children because
        /// the box is hidden most of the time.
        /// </summary>
        private static ChatBox _instance;

        private double activateTime = 0;
        private bool isTyping = false;
        private int disabledFrame = 0;

        /// <summary>
        /// Visible lines in arrival order, so Dequeue yields the oldest one; recycled lines wait in
        /// textsInactive for reuse instead of being destroyed.
        /// </summary>
        private Queue<GameObject> textsActive = new Queue<GameObject>();
        private Stack<GameObject> textsInactive = new Stack<GameObject>();

        [SerializeField] private GameObject textPrototype;
        [SerializeField] private VerticalLayoutGroup layoutGroup;
        [SerializeField] private RectTransform textParent;
        [SerializeField] private InputField inputField;

        private static ChatBox Instance
        {
            get
            {
                if (_instance == null && InGameMenu.Instance != null)
                {
                    _instance = InGameMenu.Instance.GetComponentInChildren<ChatBox>(true);
                }
                return _instance;
            }
        }

        public static bool IsTyping
        {
            get
            {
                if (Instance == null)
                {
                    return false;
                }
                // Also true on the frame the box was closed, which lets callers ignore the key
                // press that closed it.
                return Instance.isTyping | (Instance.disabledFrame == Time.frameCount);
            }
        }

        public static void AddText(Welremex.ByteReader data)
        {
            if (Instance != null)
            {
                data.ReadU8();
                Instance.InternalAddText(data.ReadString());
            }
        }

        public static void AddText(string text)
        {
            if (Instance != null)
            {
                Instance.InternalAddText(text);
            }
        }

        public static void SendText(string text)
        {
            // Text handled as a command is not sent; anything else goes to the server as a Chat
            // message made of the message type as a ushort followed by the text.
            if (!Chat.Chat.TryIfCommand(text))
            {
                using (var builder = Welremex.ByteBuilder.Get())
                {
                    builder.Write((ushort)General.Networking.ServerMessageType.Chat);
                    builder.Write(text);
                    ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
                }
            }
        }

        // Recently closed => enter key pressed to close, so don't allow it to possibly open piece.
        public bool ClosedRecently { get { return disabledFrame == Time.frameCount; } }

        void InternalAddText(string text)
        {
            GameObject item;

            if (textsInactive.Count == 0)
            {
                item = GameObject.Instantiate(textPrototype, textParent);
            }
            else
            {
                item = textsInactive.Pop();
            }

            Text textComp = item.GetComponent<Text>();
            textComp.text = text;

            item.transform.SetAsLastSibling();
            item.transform.localScale = Vector3.one;
            item.SetActive(true);
            textsActive.Enqueue(item);

            // Restarts the fade timer so the log stays visible for another timeTillFade seconds.
            this.activateTime = Welremex.Time.SecondsSinceStartDouble;

            this.gameObject.SetActive(true);
            // When the box is shown only to display a message, the input field stays disabled so
            // it takes no keystrokes.
            if (!isTyping)
            {
                inputField.enabled = false;
            }
        }

        public override string GetPopupIdentifier()
        {
            return "ChatBox";
        }

        public override bool TrySetPopupState(bool state)
        {
            // The box is already visible because of an incoming message but is not in typing mode,
            // so this only enables and focuses the input and unlocks the cursor.
            if (state && !isTyping && gameObject.activeSelf)
            {
                // Refocus if it's active.
                inputField.enabled = true;
                inputField.ActivateInputField();
                GameManager.SetCursorLock(false);
                isTyping = true;
                return true;
            }

            // Otherwise visibility is toggled; closing records disabledFrame so IsTyping and
            // ClosedRecently report the close for the rest of this frame.
            if (state != gameObject.activeSelf)
            {
                gameObject.SetActive(state);
                GameManager.SetCursorLock(!state);
                isTyping = state;
                if (state)
                {
                    inputField.enabled = true;
                    inputField.ActivateInputField();
                }
                else
                {
                    inputField.enabled = false;
                    disabledFrame = Time.frameCount;
                }
            }
            return true;
        }

        [SerializeField]
        void OnSubmit(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                SendText(text);
                this.activateTime = Welremex.Time.SecondsSinceStartDouble;
            }

            inputField.text = string.Empty;
            isTyping = false;
            disabledFrame = Time.frameCount;
            GameManager.SetCursorLock(true);
            InGameMenu.Instance.TryClosePopups();
        }

        [SerializeField]
        void Update()
        {
            // Only the oldest line is recycled per frame, so a sudden overflow is trimmed over
            // several frames.
            if (layoutGroup.preferredHeight > height)
            {
                GameObject item = textsActive.Dequeue();
                item.SetActive(false);
                textsInactive.Push(item);
            }

            if (isTyping)
            {
                return;
            }

            var time = (float)(Welremex.Time.SecondsSinceStartDouble - this.activateTime);

            // Example: with the last message at 100.0 s and no typing, the first Update at or
            // after 106.0 s hides the box.
            if (time >= timeTillFade)
            {
                this.gameObject.SetActive(false);
                disabledFrame = Time.frameCount;
                isTyping = false;
            }
        }
    }
}
