/*
 * Registers recipes by unique name and groups them per limit-type identifier into default lists,
 * which are always available, and optional lists, which a player must unlock; it also maps block
 * names to limit types. Each player gets a PlayerRecipeStorage that holds their unlocked optional
 * names and only those limit and priority settings that differ from a recipe's defaults.
 * AvailableRecipesIList presents a limit type's defaults followed by the player's unlocked
 * optionals, live and read-only. SendLimits writes that same order to the client with each
 * recipe's effective setting. Overrides are saved under "recipeLimits" when a player is saved and
 * reapplied on load; the unlocked set is not written.
 */
using Welremex.JSON;
using static ModLoader;
using Welremex;
using Welremex.Chatting;
using System.Collections;
using static Players;
using System.Collections.Generic;

[ModManagerAttribute]
public static class RecipeStorage
{
    /// <summary>
    /// Pairs a limit with a priority; SetLimit and SetPriority return changed copies and leave the
    /// original as it was.
    /// </summary>
    public struct RecipeSetting
    {
        public int Limit;
        public int Priority;
        public RecipeSetting(int limit, int priority)
        {
            Limit = limit;
            Priority = priority;
        }
        public RecipeSetting(Recipe recipe) : this(recipe.DefaultLimit, recipe.DefaultPriority) { }
        public RecipeSetting SetLimit(int limit)
        {
            return new RecipeSetting(limit, Priority);
        }
        public RecipeSetting SetPriority(int priority)
        {
            return new RecipeSetting(Limit, priority);
        }

        public static readonly RecipeSetting Default = new RecipeSetting(0,0);
    }

    public class PlayerRecipeStorage
    {
        private readonly Player player;
        /// <summary>
        /// Holds only settings that differ from the recipe's defaults, because SetRecipeSetting
        /// removes an entry that is set back to its defaults; Count and saving rely on this.
        /// </summary>
        private readonly Dictionary<string, RecipeSetting> limits = new Dictionary<string, RecipeSetting>();
        /// <summary>
        /// Names of the optional recipes this player has unlocked; default recipes are counted as
        /// available without appearing here.
        /// </summary>
        private readonly HashSet<string> unlockedRecipes = new HashSet<string>();

        public PlayerRecipeStorage(Player player)
        {
            this.player = player;
        }
        public Player Player { get { return player; } }

        public int Count { get { return limits.Count; } }
        public Dictionary<string, RecipeSetting> Limits { get { return limits; } }
        public HashSet<string> UnlockedRecipes { get { return unlockedRecipes; } }

        /// <summary>
        /// Resolves a setting in three steps: the player's override, then the defaults of the
        /// passed recipe or of the registered recipe with that name, then a logged Default. A
        /// non-null recipe argument skips the registry lookup and is not checked against
        /// recipeName.
        /// </summary>
        public RecipeSetting GetRecipeSetting(string recipeName, Recipe recipe = null)
        {
            RecipeSetting value;
            if (limits.TryGetValue(recipeName, out value))
            {
                return value;
            }

            if(recipe != null || RecipeStorage.recipeStorage.TryGetValue(recipeName, out recipe))
            {
                return new RecipeSetting(recipe);
            }

            Log.WriteError("Invalid recipe: {0}", recipeName);
            return RecipeSetting.Default;
        }

        public void SetRecipeSetting(string recipeName, RecipeSetting settings)
        {
            // Limits above 2,000,000,000 are capped to that value; priority is passed through
            // unchanged.
            settings.Limit = Math.Min(settings.Limit, 2000000000);
            // A negative limit is refused with a chat message to the player, and the stored
            // setting stays as it was.
            if (settings.Limit < 0)
            {
                Chat.Send(player, "Can't set limit to lower than zero", ChatSenderType.Server);
                return;
            }

            Recipe recipe;
            if(!TryGetRecipe(recipeName, out recipe))
            {
                Log.WriteError("Invalid recipe: {0}", recipeName);
                return;
            }

            // Setting a recipe back to its defaults deletes the override: with defaults of limit
            // 10 and priority 0, (10, 0) removes the entry, while (12, 0) is stored.
            if(settings.Limit == recipe.DefaultLimit && settings.Priority == recipe.DefaultPriority)
            {
                limits.Remove(recipeName);
                return;
            }

            limits[recipeName] = settings;
        }

        /// <summary>
        /// Starts from the current effective setting so the other field is kept; SetLimit on an
        /// override of (5, 3) stores (value, 3).
        /// </summary>
        public void SetLimit(string recipeName, int value)
        {
            SetRecipeSetting(recipeName, GetRecipeSetting(recipeName).SetLimit(value));
        }

        public void SetPriority(string recipeName, int value)
        {
            SetRecipeSetting(recipeName, GetRecipeSetting(recipeName).SetPriority(value));
        }

        /// <summary>
        /// Writes one object per override, keyed by recipe name, with "limit" and "priority"
        /// members, the same shape LoadFromJSON reads.
        /// </summary>
        public JSONNode GetJSON()
        {
            JSONNode node = new JSONNode(NodeType.Object);

            foreach(KeyValuePair<string, RecipeSetting> limit in limits)
            {
                node.SetAs(limit.Key, new JSONNode(NodeType.Object)
                    .SetAs("limit", limit.Value.Limit)
                    .SetAs("priority", limit.Value.Priority));
            }

            return node;
        }

        /// <summary>
        /// Skips names that are not registered and sends every value through SetRecipeSetting, so
        /// capping, the negative check and removal of default-valued entries also apply on load.
        /// </summary>
        public void LoadFromJSON(JSONNode node)
        {
            foreach(KeyValuePair<string, JSONNode> kv in node.LoopObject())
            {
                if(recipeStorage.ContainsKey(kv.Key))
                {
                    // A plain value sets only the limit through SetLimit, so the player's current
                    // priority for that recipe is kept.
                    if(kv.Value.NodeType == NodeType.Value)
                    {
                        //old file for backwards compat
                        SetLimit(kv.Key, kv.Value.GetAs<int>());
                    }
                    else
                    {
                        SetRecipeSetting(kv.Key, new RecipeSetting
                            (kv.Value.GetAs<int>("limit"), kv.Value.GetAs<int>("priority")));
                    }
                }
            }
        }
        
        public bool IsRecipeAvailable(string recipeName)
        {
            return unlockedRecipes.Contains(recipeName);
        }

        /// <summary>
        /// Changes only the unlocked set. With a limit type given and a player that should receive
        /// data, the limits of that one type are resent; with null, nothing is sent.
        /// </summary>
        public void SetRecipeAvailability(string recipeName, bool state, string limitType = null)
        {
            if(state)
            {
                unlockedRecipes.Add(recipeName);
            }
            else
            {
                unlockedRecipes.Remove(recipeName);
            }
            if(limitType != null && player.ShouldSendData)
            {
                SendLimits(player, limitType);
            }
        }

        /// <summary>
        /// Returns a new view over this storage that reads the registries on every access, so later
        /// unlocks show up in it.
        /// </summary>
        public AvailableRecipesIList<T> GetAvailableRecipes<T>(string limitType) where T : Recipe
        {
            return new AvailableRecipesIList<T>(this, limitType);
        }
    }


	/// <summary>
	/// A read-only list view whose indices run over the limit type's default recipes first, then
	/// over the unlocked optional recipes in list order. Nothing is cached, so Count and each
	/// element are recomputed on every call.
	/// </summary>
	public struct AvailableRecipesIList<T> : IList<T> where T : Recipe
	{
        PlayerRecipeStorage storage;
        string limitType;
        public AvailableRecipesIList(PlayerRecipeStorage storage, string limitType)
        {
            this.storage = storage;
            this.limitType = limitType;
        }

        /// <summary>
        /// With defaults [A, B] and optionals [C, D, E], of which D and E are unlocked: index 1
        /// gives B. Index 2 drops to 0 past the defaults, skips C and returns D. Index 3 drops to
        /// 1, counts D and returns E. Index 4 throws.
        /// </summary>
        public T this[int index] {
            get {
                List<Recipe> recipes;
                if(TryGetDefaultRecipes(limitType, out recipes))
                {
                    if(index < recipes.Count)
                    {
                        return (T)recipes[index];
                    }
                    index -= recipes.Count;
                }

                if(TryGetOptionalRecipes(limitType, out recipes))
                {
                    for(int i = 0; i < recipes.Count; i++)
                    {
                        if (storage.IsRecipeAvailable(recipes[i].Name))
                        {
                            // The post-decrement compares before it counts down, so the index-th
                            // unlocked recipe, counting from zero, is returned.
                            if(index-- == 0)
                            {
                                return (T)recipes[i];
                            }
                        }
                    }
                }

                throw new System.ArgumentOutOfRangeException();
            }
            set {
                throw new System.NotSupportedException();
            }
        }

        public int Count { get {
                int defaultCount = 0;

                List<Recipe> recipes;
                if(TryGetDefaultRecipes(limitType, out recipes))
                {
                    defaultCount = recipes.Count;
                }

                int availableCount = 0;

                if(TryGetOptionalRecipes(limitType, out recipes))
                {
                    for (int i = 0; i < recipes.Count; i++)
                    {
                        if (storage.IsRecipeAvailable(recipes[i].Name))
                        {
                            availableCount++;
                        }
                    }
                }

                return defaultCount + availableCount;
            } }
        public bool IsReadOnly { get { return true; } }

        public void Add(T item)
        {
            throw new System.NotSupportedException();
        }

        public void Clear()
        {
            throw new System.NotSupportedException();
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Writes Count items starting at arrayIndex; an array that is too short raises
            // IndexOutOfRangeException partway through.
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        /// <summary>
        /// Builds a snapshot list first, so unlocks made during enumeration do not change what is
        /// yielded.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            int count = Count;
            List<T> result = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                result.Add(this[i]);
            }
            return result.GetEnumerator();
        }

        /// <summary>
        /// Because T is constrained to a class, == compares references, so only the same Recipe
        /// instance matches. Each this[i] rescans the optional list, so the search grows with the
        /// square of that list's length.
        /// </summary>
        public int IndexOf(T item)
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                if (this[i] == item)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, T item)
        {
            throw new System.NotSupportedException();
        }

        public bool Remove(T item)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new System.NotSupportedException();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }


    /// <summary>
    /// Filled lazily by GetPlayerStorage and LoadPlayer; SendLimits creates an entry for any player
    /// it is called for.
    /// </summary>
    static Dictionary<Player, PlayerRecipeStorage> perPlayerStorage = new Dictionary<Player, PlayerRecipeStorage>();

    static Dictionary<string, List<Recipe>> defaultRecipesPerLimitType = new Dictionary<string, List<Recipe>>();
    public static Dictionary<string, List<Recipe>> DefaultRecipesPerLimitType { get { return defaultRecipesPerLimitType; } }

    static Dictionary<string, List<Recipe>> optionalRecipesPerLimitType = new Dictionary<string, List<Recipe>>();
    public static Dictionary<string, List<Recipe>> OptionalRecipesPerLimitType { get { return optionalRecipesPerLimitType; } }

    /// <summary>
    /// Every recipe registered through AddRecipe, across all limit types; names are unique because
    /// duplicates are refused.
    /// </summary>
    static Dictionary<string, Recipe> recipeStorage = new Dictionary<string, Recipe>();
    public static Dictionary<string, Recipe> Recipes { get { return recipeStorage; } }

    static Dictionary<string, string> blockNameToLimitTypeMapping = new Dictionary<string, string>();
    public static Dictionary<string, string> BlockNameToLimitTypeMapping { get { return blockNameToLimitTypeMapping; } }

    /// <summary>
    /// Cached mapping message; AddBlockToRecipeMapping resets it to null so SendLimitsMapping
    /// rebuilds it on its next call.
    /// </summary>
    static byte[] limitMappingPackage = null;
    public static Dictionary<Player, PlayerRecipeStorage> PerPlayerStorage { get { return perPlayerStorage; } }

    public static PlayerRecipeStorage GetPlayerStorage(Player player)
    {
        PlayerRecipeStorage storage;
        if (!perPlayerStorage.TryGetValue(player, out storage))
        {
            perPlayerStorage[player] = storage = new PlayerRecipeStorage(player);
        }
        return storage;
    }

    /// <summary>
    /// Keeps the first recipe registered under a name. A later recipe with that name is logged and
    /// refused with false, and the grouping methods then leave it out of their lists.
    /// </summary>
    public static bool AddRecipe(Recipe recipe)
    {
        if(recipeStorage.ContainsKey(recipe.Name))
        {
            Log.WriteError("Trying to overwrite recipe {0}, ignoring. Remove it explicitly before or choose a unique name.", recipe.Name);
            return false;
        }
        recipeStorage[recipe.Name] = recipe;
        return true;
    }

    public static bool TryGetRecipe(string name, out Recipe recipe)
    {
        return recipeStorage.TryGetValue(name, out recipe);
    }

    public static bool TryGetOptionalRecipes(string limitType, out List<Recipe> recipes)
    {
        return optionalRecipesPerLimitType.TryGetValue(limitType, out recipes);
    }

    public static bool TryGetDefaultRecipes(string limitType, out List<Recipe> recipes)
    {
        return defaultRecipesPerLimitType.TryGetValue(limitType, out recipes);
    }

    /// <summary>
    /// Replaces any earlier identifier for the block and drops the cached message.
    /// </summary>
    public static void AddBlockToRecipeMapping(string blockName, string identifier)
    {
        blockNameToLimitTypeMapping[blockName] = identifier;
        limitMappingPackage = null;
    }

    /// <summary>
    /// Adds a recipe that will always be available.
    /// </summary>
    public static void AddDefaultLimitTypeRecipe(string identifier, Recipe recipe)
    {
        // Registration comes first, so a duplicate name is never added to a list; the list for an
        // identifier is created with its first recipe.
        if(AddRecipe(recipe))
        {
            List<Recipe> recipes;
            if (defaultRecipesPerLimitType.TryGetValue(identifier, out recipes))
            {
                recipes.Add(recipe);
            }
            else
            {
                defaultRecipesPerLimitType[identifier] = new List<Recipe> { recipe };
            }
        }
    }

    /// <summary>
    /// Routes each recipe to the optional or the default group by its IsOptional flag.
    /// </summary>
    public static void AddLimitTypeRecipes(string identifier, IList<Recipe> recipes)
    {
        for (int i = 0; i < recipes.Count; i++)
        {
            if(recipes[i].IsOptional)
            {
                AddOptionalLimitTypeRecipe(identifier, recipes[i]);
            }
            else
            {
                AddDefaultLimitTypeRecipe(identifier, recipes[i]);
            }
        }
    }

    /// <summary>
    /// Adds a recipe that can be unlocked by the player.
    /// </summary>
    public static void AddOptionalLimitTypeRecipe(string identifier, Recipe recipe)
    {
        if (AddRecipe(recipe))
        {
            List<Recipe> recipes;
            if (optionalRecipesPerLimitType.TryGetValue(identifier, out recipes))
            {
                recipes.Add(recipe);
            }
            else
            {
                optionalRecipesPerLimitType[identifier] = new List<Recipe> { recipe };
            }
        }
    }

    /// <summary>
    /// The message holds the type, the pair count, then a block name and a limit type for each
    /// pair. It is built once and sent unchanged to every player until the mapping changes.
    /// </summary>
    public static void SendLimitsMapping(Player player)
    {
        if(limitMappingPackage == null)
        {
            using(ByteBuilder bb = ByteBuilder.Get())
            {
                bb.Write((ushort)General.Networking.ClientMessageType.ReceiveLimitMapping);
                bb.Write(blockNameToLimitTypeMapping.Count);
                foreach(KeyValuePair<string, string> kv in blockNameToLimitTypeMapping)
                {
                    bb.Write(kv.Key);
                    bb.Write(kv.Value);
                }
                limitMappingPackage = bb.ToArray();
            }
        }

        NetworkWrapper.Send(limitMappingPackage, player.ID);
    }

    public static void SendLimits(Player player, string type)
    {
        PlayerRecipeStorage storage = GetPlayerStorage(player);
        int availableOptionals = 0;
        List<Recipe> defaults;
        // An unknown type leaves defaults null, which the count and the loop below treat as zero
        // recipes.
        defaultRecipesPerLimitType.TryGetValue(type, out defaults);
        List<Recipe> optionals;
        if (optionalRecipesPerLimitType.TryGetValue(type, out optionals))
        {
            for(int i = 0; i < optionals.Count; i++)
            {
                if(storage.IsRecipeAvailable(optionals[i].Name))
                {
                    availableOptionals++;
                }
            }
        }

        using (ByteBuilder bb = ByteBuilder.Get())
        {
            bb.Write((ushort)General.Networking.ClientMessageType.ReceiveLimits);
            // The count goes first, so the available optionals are counted before anything is
            // written; the order that follows matches AvailableRecipesIList.
            bb.Write((defaults == null ? 0 : defaults.Count) + availableOptionals);

            if(defaults != null)
            {
                for (int i = 0; i < defaults.Count; i++)
                {
                    // Each recipe carries the player's effective setting, either the override or
                    // the recipe's default.
                    defaults[i].ToBytesLimitRecipe(bb, storage.GetRecipeSetting(defaults[i].Name));
                }
            }

            if(availableOptionals > 0)
            {
                for(int i = 0; i < optionals.Count; i++)
                {
                    if(storage.IsRecipeAvailable(optionals[i].Name))
                    {
                        optionals[i].ToBytesLimitRecipe(bb, storage.GetRecipeSetting(optionals[i].Name));
                    }
                }
            }
            
            NetworkWrapper.Send(bb.ToArray(), player.ID);
        }
    }

    [ModCallback(EModCallbackType.OnSavingPlayer, "welremex.server.saveplayerlimits")]
    static void SavePlayer(JSONNode n, Player player)
    {
        PlayerRecipeStorage storage;
        // Nothing is written for a player without overrides, even when they have unlocked recipes.
        if(perPlayerStorage.TryGetValue(player, out storage) && storage.Count > 0)
        {
            n.SetAs("recipeLimits", storage.GetJSON());
        }
    }

    [ModCallback(EModCallbackType.OnLoadingPlayer, "welremex.server.loadplayerlimits")]
    static void LoadPlayer(JSONNode n, Player player)
    {
        JSONNode limitsNode;
        // Only an object node is loaded; the storage is created here the same way GetPlayerStorage
        // would create it.
        if (n.TryGetChild("recipeLimits", out limitsNode) && limitsNode.NodeType == NodeType.Object)
        {
            PlayerRecipeStorage storage;
            if(!perPlayerStorage.TryGetValue(player, out storage))
            {
                storage = new PlayerRecipeStorage(player);
                perPlayerStorage[player] = storage;
            }

            storage.LoadFromJSON(limitsNode);
        }
    }

}
