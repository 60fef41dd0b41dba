/*
 * Shows short-lived indicators above NPCs for crafting progress, missing items, errors or health,
 * using pooled objects driven by server messages. Process reads a message, finds or reuses the
 * NPC's indicator through GetIndicatorObject and configures it through a Set overload, which
 * attaches it to the NPC and starts a time window. UpdateInstances advances each active
 * indicator's progress bar and turns it toward the player. When the window ends, the indicator
 * returns itself to the pool. activeObjects maps each NPC to its current indicator, pooledObjects
 * holds idle ones and allIndicators lists every created one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using NPC;

namespace ColonySurvival.Client.UI.Ingame
{
    public class NPCIndicator : MonoBehaviour
    {
        #region Private

        [SerializeField] private RawImage icon;
        [SerializeField] private Image sliderFull;
        [SerializeField] private Image sliderEmpty;
        [SerializeField] private Image redBand;

        static UnityEngine.Color HappyColorA = new UnityEngine.Color(50f / 255f, 223f / 255f, 58f / 255f);
        static UnityEngine.Color HappyColorB = new UnityEngine.Color(37f / 255f, 124f / 255f, 37f / 255f);
        static UnityEngine.Color SadColorA = new UnityEngine.Color(225f / 255f, 30f / 255f, 30f / 255f);
        static UnityEngine.Color SadColorB = new UnityEngine.Color(88f / 255f, 25f / 255f, 25f / 255f);


        /// <summary>
        /// Start and end of the display window in seconds since start; progress is the fraction of
        /// that window elapsed.
        /// </summary>
        private double timeStart = 0;
        private double timeToDiscard = 0;
        private bool isActiveIndicator = false;
        /// <summary>
        /// Last drawn step, so the bar and rotation are touched only when the step changes.
        /// </summary>
        private int lastState = -1;
        private NPCIndicatorType indicatorType;

        private static Stack<GameObject> pooledObjects = new Stack<GameObject>();
        private static Dictionary<NPCIdentifier, GameObject> activeObjects = new Dictionary<NPCIdentifier, GameObject>();

        private NPCIdentifier parent = new NPCIdentifier();
        private static GameObject poolParent;
        private static GameObject prefab;
        /// <summary>
        /// Every indicator ever instantiated, pooled or not; UpdateInstances walks this list.
        /// </summary>
        private static readonly List<NPCIndicator> allIndicators = new List<NPCIndicator>();

        private void InstanceUpdate(double timeNow, Vector3 fakePlayerPos)
        {
            if (timeNow >= timeToDiscard)
            {
                ResetToPool();
                return;
            }

            // Closer indicators use more, finer steps; perStep times slideStep is 30 in every
            // band, so the bar ends 30 units wide.
            float perStep = 10f;
            float slideStep = 3f;

            float distanceSquared = (transform.position - fakePlayerPos).sqrMagnitude;
            if (distanceSquared < 20f * 20f)
            {
                perStep = 30f;
                slideStep = 1f;
            }
            else if (distanceSquared < 50f * 50f)
            {
                perStep = 10f;
                slideStep = 3f;
            }
            else
            {
                perStep = 3f;
                slideStep = 10f;
            }

            // Example halfway through the window: within 20 units the state is 15 and the width
            // 15, while beyond 50 units the state is 1 and the width 10, so distant indicators
            // change less often.
            int state = (int)(Welremex.Math.InverseLerp(timeStart, timeToDiscard, timeNow) * perStep);
            if (state != lastState)
            {
                lastState = state;
                // The rotation follows the direction from the player position to the indicator and
                // is updated only on step changes.
                transform.rotation = Quaternion.LookRotation(transform.position - fakePlayerPos, Vector3.up);
                // Health bars keep the width set from the health value; missing icons, as for
                // science progress before research is known, are retried here.
                if (indicatorType != NPCIndicatorType.Health)
                {
                    sliderFull.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, state * slideStep);
                    if (icon.texture == null)
                    {
                        TryUpdateIcon();
                    }
                }
            }
        }

        public void ResetToPool()
        {
            // Returning an already pooled indicator does nothing, so repeated calls do not push it
            // twice.
            if (!isActiveIndicator) return;
            if (poolParent == null)
            {
                poolParent = new GameObject("NPCIndicators");
            }

            isActiveIndicator = false;
            activeObjects.Remove(parent);
            // Clearing parent makes the next Set attach the indicator to its new NPC.
            parent = new NPCIdentifier();

            transform.SetParent(poolParent.transform);
            pooledObjects.Push(this.gameObject);
            this.gameObject.SetActive(false);
        }

        private void Set(NPCIdentifier npc, NPCIndicatorType indicatorType, ushort type, float newCooldown)
        {
            this.indicatorType = indicatorType;
            isActiveIndicator = true;
            Set(npc, newCooldown);
            SetIcon(type);
            Color a;
            Color b;
            // Crafted is green without the red band, and MissingItem is red with it.
            switch (indicatorType)
            {
                case NPCIndicatorType.Crafted:
                    a = HappyColorA;
                    b = HappyColorB;
                    redBand.enabled = false;
                    break;
                case NPCIndicatorType.MissingItem:
                    a = SadColorA;
                    b = SadColorB;
                    redBand.enabled = true;
                    break;
                // Other types return before colouring and before the immediate update.
                default:
                    return;
            }
            sliderFull.color = a;
            sliderEmpty.color = b;

            InstanceUpdate(Welremex.Time.SecondsSinceStartDouble, PlayerBody.PositionFake);
        }

        private void Set(NPCIdentifier npc, NPCIndicatorType type, float newCooldown, float health = 0f)
        {
            this.indicatorType = type;
            isActiveIndicator = true;
            Set(npc, newCooldown);
            redBand.enabled = false;
            bool happy = false;
            // Error types use icons looked up by item-type name; only SuccessIdle and
            // ScienceProgress get the green colours.
            switch (type)
            {
                case NPCIndicatorType.NoFuel:
                    SetIcon(ItemTypes.IndexLookup.GetIndex("errornofuel"));
                    break;
                case NPCIndicatorType.SuccessIdle:
                    happy = true;
                    SetIcon(ItemTypes.IndexLookup.GetIndex("erroridle"));
                    break;
                case NPCIndicatorType.NoPath:
                    SetIcon(ItemTypes.IndexLookup.GetIndex("errornopath"));
                    break;
                case NPCIndicatorType.ScienceProgress:
                    happy = true;
                    SetIcon(0);
                    TryUpdateIcon();
                    break;
                case NPCIndicatorType.Health:
                    SetIcon(0);
                    // A health value of 1 gives the 30-unit width that a finished progress bar
                    // reaches.
                    sliderFull.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, health * 30f);
                    break;
                default:
                    break;
            }
            if (happy)
            {
                sliderFull.color = HappyColorA;
                sliderEmpty.color = HappyColorB;
            }
            else
            {
                sliderFull.color = SadColorA;
                sliderEmpty.color = SadColorB;
            }
            InstanceUpdate(Welremex.Time.SecondsSinceStartDouble, PlayerBody.PositionFake);
        }

        private void TryUpdateIcon()
        {
            if (this.indicatorType == NPCIndicatorType.ScienceProgress)
            {
                var researchable = GameManager.Instance.ScienceManager.ActiveResearchable;
                if (researchable != null)
                {
                    icon.texture = ItemTypesClient.GetIconByPath(researchable.Icon);
                    icon.color = Color.white;
                }
            }
        }

        private void Set(NPCIdentifier npc, float cooldown)
        {
            // Only the first Set for an indicator attaches it to the NPC 1.25 units above its
            // transform and registers it; later calls only restart the timer. If the NPC has no
            // transform, the indicator goes back to the pool.
            if (!parent.IsValid)
            {
                parent = npc;
                Transform npcTransform;
                if (!npc.TryGetTransform(out npcTransform))
                {
                    ResetToPool();
                    return;
                }
                this.transform.SetParent(npcTransform);
                this.transform.position = (this.transform.parent.position + new Vector3(0f, 1.25f, 0f));
                activeObjects[npc] = this.gameObject;
                GetComponent<Canvas>().enabled = true;
            }
            timeStart = Welremex.Time.SecondsSinceStartDouble;
            // For example, a cooldown of 4 at time 10 shows the indicator until 14.
            timeToDiscard = timeStart + cooldown;
        }

        private void SetIcon(ushort type)
        {
            if (type == 0)
            {
                icon.texture = null;
                icon.color = new Color(0f, 0f, 0f, 0f);
            }
            else
            {
                icon.texture = ItemTypesClient.GetIconByType(type);
                icon.color = Color.white;
            }
        }

        #endregion

        #region Public

        public static void Process(Welremex.ByteReader data)
        {
            NPCIndicatorType indicatorType = (NPCIndicatorType)data.ReadU8();
            NPCIdentifier npc = data.ReadS32();
            // Messages for NPCs this client does not know are ignored.
            if (!NPCManager.Exists(npc))
            {
                return;
            }
            // Each payload is read in argument order, which C# evaluates left to right. Crafted
            // and MissingItem carry a u16 item type and then an f32 cooldown; the error and
            // science types carry an f32 cooldown; Health carries an f32 cooldown and then an f32
            // health.
            switch (indicatorType)
            {
                case NPCIndicatorType.None:
                    // Removal only expires the window, and the next UpdateInstances pools the
                    // indicator.
                    RemoveIndicatorObject(npc);
                    break;
                case NPCIndicatorType.Crafted:
                case NPCIndicatorType.MissingItem:
                    GetIndicatorObject(npc).GetComponent<NPCIndicator>().Set(npc, indicatorType, data.ReadU16(), data.ReadF32());
                    break;
                case NPCIndicatorType.NoFuel:
                case NPCIndicatorType.SuccessIdle:
                case NPCIndicatorType.NoPath:
                case NPCIndicatorType.ScienceProgress:
                    GetIndicatorObject(npc).GetComponent<NPCIndicator>().Set(npc, indicatorType, data.ReadF32(), 0f);
                    break;
                case NPCIndicatorType.Health:
                    GetIndicatorObject(npc).GetComponent<NPCIndicator>().Set(npc, indicatorType, data.ReadF32(), data.ReadF32());
                    break;
            }
        }

        private static GameObject GetIndicatorObject(NPCIdentifier npc)
        {
            GameObject go;

            // Destroyed objects compare equal to null in Unity, so stale entries are skipped here
            // and in the pool.
            if (activeObjects.TryGetValue(npc, out go) && go != null)
            {
                go.SetActive(true);
                return go;
            }

            while (pooledObjects.Count > 0)
            {
                go = pooledObjects.Pop();
                if (go != null)
                {
                    go.SetActive(true);
                    return go;
                }
            }

            // The prefab is loaded once from Resources, and only brand-new instances join
            // allIndicators, so each appears there once.
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>("NPCIndicator");
            }

            GameObject newGo = GameObject.Instantiate(prefab);
            allIndicators.Add(newGo.GetComponent<NPCIndicator>());
            return newGo;
        }

        private static void RemoveIndicatorObject(NPCIdentifier npc)
        {
            GameObject gameObject;
            if (activeObjects.TryGetValue(npc, out gameObject) && gameObject != null)
            {
                gameObject.GetComponent<NPCIndicator>().timeToDiscard = 0.0;
            }
        }

        public static void UpdateInstances()
        {
            // Time/position queried once per frame.
            double now = Welremex.Time.SecondsSinceStartDouble;
            Vector3 playerPos = PlayerBody.PositionFake;

            int i = 0;
            // Destroyed indicators are removed in place without advancing i, so the next one is
            // not skipped.
            while (i < allIndicators.Count)
            {
                NPCIndicator indicator = allIndicators[i];
                if (indicator == null)
                {
                    allIndicators.RemoveAt(i);
                    continue;
                }
                i++;

                if (!indicator.isActiveIndicator)
                {
                    continue;
                }

                indicator.InstanceUpdate(now, playerPos);
            }
        }

        #endregion
    }
}
