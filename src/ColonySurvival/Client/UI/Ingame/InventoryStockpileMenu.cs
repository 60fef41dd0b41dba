/*
 * Drives the stockpile grid and the held-item cursor used to move items between inventory,
 * stockpile and crafting. Static click handlers read and change Stockpile and Inventory state,
 * then call the registered instance to update the dragged-item image, which Update keeps under the
 * mouse. InstanceRefresh rebuilds the grid when SetDirty flags it or SetActive is called, and it
 * keeps at least 60 slots. Clicks are ignored while Stockpile is waiting on the server.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace ColonySurvival.Client.UI.Ingame
{
    public class InventoryStockpileMenu : MonoBehaviour
    {
        #region Private

        private const int MinimumItems = 60;

        [SerializeField] private RectTransform contentParent;
        [SerializeField] private GameObject prototype;

        [SerializeField] private RectTransform draggingTransform;
        [SerializeField] private RawImage draggingImage;
        [SerializeField] private Text draggingText;

        /// <summary>
        /// Set in Start; the static handlers reach the view through it.
        /// </summary>
        private static InventoryStockpileMenu instance;

        /// <summary>
        /// Starts true so the first Update fills the grid.
        /// </summary>
        private bool isDirty = true;

        #endregion

        #region MonoBehaviour

        void Start()
        {
            instance = this;
        }

        void Update()
        {
            UpdateDraggedPosition();

            if (isDirty)
            {
                isDirty = false;
                InstanceRefresh();
            }
        }

        #endregion

        #region View Wrappers

        public void SetActive()
        {
            InstanceRefresh();
        }

        #endregion

        #region View

        void UpdateDraggedPosition()
        {
            if (draggingTransform.gameObject.activeSelf)
            {
                draggingTransform.position = Input.mousePosition;
            }
        }

        void InstanceClearDragging()
        {
            Stockpile.ClearDragging();
            draggingTransform.gameObject.SetActive(false);
            draggingImage.texture = null;
            draggingText.text = null;
        }

        void InstanceSetDragging(InventoryItem spot)
        {
            Stockpile.SetDragging(spot);
            // The cursor image is shown only for a nonzero type with a positive amount; any other
            // value hides it, while Stockpile still records the value.
            if (spot.Type > 0 && spot.Amount > 0)
            {
                draggingTransform.gameObject.SetActive(true);
                draggingImage.texture = ItemTypesClient.GetIconByType(spot.Type);
                draggingText.text = (spot.Amount > 1) ? spot.Amount.ToString() : null;
                UpdateDraggedPosition();
            }
            else
            {
                draggingTransform.gameObject.SetActive(false);
            }
        }

        void InstanceRefresh()
        {
            // The prototype is active while cloning so new slots are created active, and it is
            // hidden again at the end.
            prototype.SetActive(true);

            int existing = contentParent.childCount;

            // Pads the grid up to MinimumItems slots, each cloned with its own index.
            while (existing < MinimumItems)
            {
                NewObject(existing++);
            }

            int i = 0;
            for (; i < Stockpile.Count; i++)
            {
                GameObject go = (i >= existing) ? NewObject(i) : contentParent.GetChild(i).gameObject;
                SetObject(go, Stockpile.GetAt(i));
            }

            // Leftover slots below 60 are cleared and higher ones destroyed. For example, 75
            // entries over 80 slots destroys slots 75 to 79, while 10 entries over 60 slots shows
            // 50 empty ones. Destroy is deferred until the frame's update ends, so GetChild(i)
            // still sees the same children during this loop.
            for (; i < existing; i++)
            {
                if (i < MinimumItems)
                {
                    SetObject(contentParent.GetChild(i).gameObject, InventoryItem.Empty);
                }
                else
                {
                    Destroy(contentParent.GetChild(i).gameObject);
                }
            }

            prototype.SetActive(false);
        }

        public static void UpdateDragged()
        {
            if (instance != null)
            {
                instance.InstanceSetDragging(Stockpile.DraggedItems);
            }
        }

        public static void OnClickCrafting(Crafting.Recipe recipe)
        {
            if (Stockpile.IsWaitingForServer)
            {
                return;
            }

            InventoryItem output = recipe.Output;
            var dragging = Stockpile.DraggedItems;

            // Crafting into a hand that holds a different item type is refused.
            if ((dragging.Type != 0) & (dragging.Type != output.Type))
            {
                return;
            }

            if (dragging.Type == 0)
            {
                // With the stack-crafting key held, the returned multiplier scales the output
                // placed in hand.
                if (InputManager.GetKeyState(InputManager.KeyEntries.StackCrafting))
                {
                    int multiplier = recipe.TakeRequirementsFromInventoryStacked();
                    instance.InstanceSetDragging(output * multiplier);
                }
                else
                {
                    if (recipe.TakeRequirementsFromInventory())
                    {
                        instance.InstanceSetDragging(output);
                    }
                }
            }
            else
            {
                int max = ItemTypes.GetType(output.Type).MaxStackSize;
                // Adding to a held stack must stay within the max stack size; for example, max 100
                // while holding 95 with an output of 10 gives 105, so the click is ignored.
                if (output.Amount + dragging.Amount > max)
                {
                    return;
                }

                if (recipe.TakeRequirementsFromInventory())
                {
                    instance.InstanceSetDragging(dragging + output.Amount);
                }
            }
        }

        public static void OnClickInventory(int index, PointerEventData.InputButton input)
        {
            if (Stockpile.IsWaitingForServer)
            {
                return;
            }

            InventoryItem hovering = Inventory.GetAt(index);
            var dragging = Stockpile.DraggedItems;

            // Empty hand: left click takes the whole slot, and right click takes half rounded down
            // but at least one. For example, 7 items gives 3 in hand and leaves 4, and a single
            // item is taken whole.
            if (dragging.Amount == 0)
            {
                if (hovering.Amount > 0)
                {
                    int half = Welremex.Math.Max(1, hovering.Amount / 2);
                    if ((half >= hovering.Amount) || input == PointerEventData.InputButton.Left)
                    {
                        Inventory.SetAt(index, InventoryItem.Empty);
                        instance.InstanceSetDragging(hovering);
                    }
                    else if (input == PointerEventData.InputButton.Right)
                    {
                        Inventory.SetAt(index, hovering - half);
                        instance.InstanceSetDragging(new InventoryItem(hovering.Type, half));
                    }
                }
            }
            else if (hovering.Amount == 0)
            {
                // Holding items over an empty slot: left click places all of them, and right click
                // places one and keeps the rest; a single held item is placed either way.
                if ((dragging.Amount == 1) || input == PointerEventData.InputButton.Left)
                {
                    Inventory.SetAt(index, dragging);
                    instance.InstanceClearDragging();
                }
                else if (input == PointerEventData.InputButton.Right)
                {
                    Inventory.SetAt(index, dragging.Type, 1);
                    instance.InstanceSetDragging(dragging - 1);
                }
            }
            else if (hovering.Type == dragging.Type)
            {
                // Same type: nothing happens if the slot is already full; otherwise left click
                // adds the whole hand and right click adds one.
                int max = ItemTypes.GetType(hovering.Type).MaxStackSize;
                if (max <= hovering.Amount)
                {
                    return;
                }

                int amount = (input == PointerEventData.InputButton.Left) ? dragging.Amount : 1;

                // Overflow fills the slot to max and keeps the rest in hand. For example, with max
                // 50, a slot of 40 and 30 held on left click, the slot becomes 50 and the hand 40
                // + 30 - 50 = 20.
                if (hovering.Amount + amount > max)
                {
                    Inventory.SetAt(index, dragging.Type, max);
                    instance.InstanceSetDragging(hovering + (amount - max));
                }
                else
                {
                    Inventory.SetAt(index, dragging.Type, hovering.Amount + amount);
                    if (amount == dragging.Amount)
                    {
                        instance.InstanceClearDragging();
                    }
                    else
                    {
                        instance.InstanceSetDragging(new InventoryItem(dragging.Type, dragging.Amount - amount));
                    }
                }
            }
            else
            {
                // Different types: the held stack and the slot contents swap.
                Inventory.SetAt(index, dragging);
                instance.InstanceSetDragging(hovering);
            }
        }

        public static void OnClickStockpile(int index, PointerEventData.InputButton input)
        {
            if (Stockpile.IsWaitingForServer)
            {
                return;
            }

            var dragging = Stockpile.DraggedItems;

            if (dragging.Amount > 0)
            {
                // Left click or a single held item deposits everything, and right click deposits
                // one; the second argument is the held stack that remains afterwards.
                if ((input == PointerEventData.InputButton.Left) || (dragging.Amount == 1))
                {
                    Stockpile.AddWithCallback(dragging, InventoryItem.Empty);
                }
                else if (input == PointerEventData.InputButton.Right)
                {
                    Stockpile.AddWithCallback(new InventoryItem(dragging.Type, 1), dragging - 1);
                }
            }
            else
            {
                if ((index < 0) || (index >= Stockpile.Count))
                {
                    // Attempt an insert at end of stockpile: noop
                    return;
                }

                var hovering = Stockpile.GetAt(index);
                // The grab request is capped at one max stack and at the amount present, halved on
                // right click, and kept at least one. For example, 250 items with max 100 asks for
                // 100 on left and 50 on right, and 1 item on right still asks for 1.
                int max = ItemTypes.GetType(hovering.Type).MaxStackSize;
                max = Welremex.Math.Min(max, hovering.Amount);

                if (input == PointerEventData.InputButton.Right)
                {
                    max /= 2;
                }

                max = Welremex.Math.Max(1, max);
                Stockpile.SendGrabDragging(index, max);
            }
        }

        static void SetObject(GameObject obj, InventoryItem spot)
        {
            Texture2D icon = null;
            string text = null;

            if (spot != InventoryItem.Empty)
            {
                icon = ItemTypesClient.GetIconByType(spot.Type);

                // Large amounts are shown in whole thousands, so 123456 appears as 123K; an amount
                // of 1 shows no number.
                if (spot.Amount >= 100000)
                {
                    text = string.Format("{0}K", spot.Amount / 1000);
                }
                else
                {
                    text = (spot.Amount > 1) ? spot.Amount.ToString() : null;
                }
            }

            // The type is set even for empty slots, so the slot item reflects the current entry.
            obj.GetComponent<StockpileItem>().SetType(spot.Type);
            obj.GetComponent<RawImage>().texture = icon;
            obj.GetComponentInChildren<Text>().text = text;
        }

        GameObject NewObject(int i)
        {
            var go = Instantiate(prototype, contentParent);
            go.GetComponent<StockpileItem>().SetIndex(i);
            go.transform.localScale = Vector3.one;
            return go;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Defers a rebuild to the next Update; it does nothing before the instance exists.
        /// </summary>
        public static void SetDirty()
        {
            if (instance != null)
            {
                instance.isDirty = true;
            }
        }

        #endregion
    }
}
