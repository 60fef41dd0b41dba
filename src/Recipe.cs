using Welremex.JSON;
using System;
using System.Collections.Generic;
using ChatCommands;
using Welremex;
using System.Text;
using BlockTypes.Builtin;
using System.Diagnostics;

public class Recipe
{
    public enum RecipeMatchType : byte
    {
        Invalid = 0,
        FoundCraftable = 1,
        FoundMissingRequirements = 2,
        AllDone = 3
    }

    public struct RecipeMatch<T> where T : Recipe
    {
        public T FoundRecipe;//needs to be initialized while searching
        public int FoundRecipeCount;//needs to be initialized while searching
        public RecipeMatchType MatchType;

        public int NeededRecipesCount;//needs to be initialized while searching
        public int CraftableNeededRecipesCount;//needs to be initialized while searching
    };

    private readonly List<InventoryItem> requirements;
    private readonly List<InventoryItem> results;
    private readonly string name;
    private readonly int defaultLimit;
    private readonly int defaultPriority;
    private readonly bool isOptional;

    public Recipe (JSONNode node)
    {
        if (!node.TryGetAs ("name", out name))
        {
            throw new System.DataMisalignedException ("Expected recipe to have \"name\" key");
        }

        // A default limit of 2,000,000,000 is treated as unlimited by ShouldBeMade and IsPossible.
        node.TryGetAsOrDefault ("defaultLimit", out defaultLimit, 2000000000);
        node.TryGetAsOrDefault ("defaultPriority", out defaultPriority, 0);
        node.TryGetAsOrDefault ("isOptional", out isOptional, false);

        var requiresNode = node ["requires"];
        var resultsNode = node ["results"];

        requirements = new List<InventoryItem> (requiresNode.ChildCount);
        results = new List<InventoryItem> (resultsNode.ChildCount);

        foreach (var child in requiresNode.LoopArray ())
        {
            requirements.Add (new InventoryItem (child));
        }

        foreach (var child in resultsNode.LoopArray ())
        {
            results.Add (new InventoryItem (child));
        }
    }

    public Recipe (string name, List<InventoryItem> requirements, List<InventoryItem> results, int defaultLimit = 2000000000, bool isOptional = false, int defaultPriority = 0)
    {
        this.name = name;
        this.requirements = requirements;
        this.results = results;
        this.defaultLimit = defaultLimit;
        this.isOptional = isOptional;
        this.defaultPriority = defaultPriority;
    }

    /// <summary>
    /// The items needed to craft this recipe
    /// </summary>
    public List<InventoryItem> Requirements {
        get {
            return requirements;
        }
    }

    /// <summary>
    /// The results of crafting this recipe (such as a single smelted bar)
    /// </summary>
    public List<InventoryItem> Results {
        get {
            return results;
        }
    }

    /// <summary>
    /// The name of this recipe.
    /// </summary>
    public string Name {
        get { return name; }
    }

    /// <summary>
    /// The default number of crafts of this recipe to allow.
    /// </summary>
    public int DefaultLimit {
        get { return defaultLimit; }
    }

    public int DefaultPriority {
        get { return defaultPriority; }
    }

    public bool IsOptional {
        get { return isOptional; }
    }

    [Conditional ("UNITY_ASSERTIONS")]
    private void AssertIsValidRecipe ()
    {
    }

    /// <summary>
    /// Finds the type of an item (like iron bars) that is in required for this recipe and is missing.
    /// </summary>
    public virtual ushort FindMissingType (Players.Player p)
    {
        Stockpile s = Stockpile.GetStockPile (p);

        for (int i = 0; i < requirements.Count; i++)
        {
            if (!s.Contains (requirements [i]))
            {
                return requirements [i].Type;
            }
        }
        // Type 0 means every requirement is present.
        return 0;//signaling nothing found
    }

    public virtual bool IsPossible (Stockpile pile, NPC.NPCInventory inventory)
    {
        if (!inventory.Contains (Requirements))
            return false;

        for (int i = 0; i < Results.Count; i++)
        {
            InventoryItem item = Results [i];
            int limit = RecipeStorage.GetPlayerStorage (pile.Owner).GetRecipeSetting (Name).Limit;

            //cap the limit at 2 billion total.
            if (limit < 2000000000)
            {
                // Converts a limit given in crafts into an item count. For example, 10 crafts of a
                // recipe making 4 items gives 40. Limits of 2 billion or more are left unscaled and
                // the product is capped at 2 billion.
                limit = (int)Welremex.Math.Min ((long)limit * item.Amount, 2000000000L);
            }

            if (pile.Contains (item.Type, limit))
                return false;

        }
        return true;
    }

    //if return value > 0, then it says how many recipes of this type it should make
    public virtual int ShouldBeMade (Stockpile pile, RecipeStorage.PlayerRecipeStorage playerStorage = null)
    {
        int result = int.MaxValue;
        bool foundMatch = false;

        if (playerStorage == null)
        {
            playerStorage = RecipeStorage.GetPlayerStorage (pile.Owner);
        }

        for (int i = 0; i < Results.Count; i++)
        {
            int current = pile.AmountContained (Results [i].Type);
            //find the limit, cap at 2 billion crafts

            int limit = playerStorage.GetRecipeSetting (Name, this).Limit;
            if (limit < 2000000000)
            {
                limit = (int)Welremex.Math.Min ((long)limit * Results [i].Amount, 2000000000L);
            }

            if (limit >= current)
            {
                foundMatch = true;
                int mult = (limit - current);
                // Rounds up to whole crafts. With a limit of 40, a stock of 35 and 4 items per
                // craft, 5 missing items need 2 crafts.
                mult = (mult + Results [i].Amount - 1) / Results [i].Amount; //ensure we round up
                // With several results, the smallest need wins. When no result is at or under its
                // limit, the result is 0.
                result = Welremex.Math.Min (mult, result);
            }
        }

        return foundMatch ? result : 0;
    }

    public virtual void ToBytesPlayerCraftable (ByteBuilder b)
    {
        b.Write (results [0].Type);
        b.Write (results [0].Amount);
        b.Write (requirements.Count);
        for (int j = 0; j < requirements.Count; j++)
        {
            var item = requirements [j];
            b.Write (item.Type);
            b.Write (item.Amount);
        }
    }

    public virtual void ToBytesLimitRecipe (ByteBuilder b, RecipeStorage.RecipeSetting settings)
    {
        b.Write (name);
        b.Write (requirements.Count);
        for (int j = 0; j < requirements.Count; j++)
        {
            requirements [j].ToBytes (b);
        }

        b.Write (results.Count);
        for (int j = 0; j < results.Count; j++)
        {
            results [j].ToBytes (b);
        }

        b.Write (settings.Limit);
        b.Write (settings.Priority);
    }

    //if return value > 0, then it says how many recipes of this type can be made with the items in the pile right now
    public virtual int CanBeMade (Stockpile pile)
    {
        int result = int.MaxValue;
        for (int i = 0; i < Requirements.Count; i++)
        {
            InventoryItem item = Requirements [i];
            int current = pile.AmountContained (item.Type);

            if (current >= item.Amount)
            {
                // Counts whole crafts only, limited by the scarcest requirement. For example, 7 of
                // an item that needs 3 per craft allows 2.
                result = Welremex.Math.Min (current / item.Amount, result);
            } else
            {
                return 0;
            }
        }
        return result;
    }

    //this is the important function which is used to check if it should craft this type and if it has enough resources to do so
    public static RecipeMatch<TRecipe> MatchRecipe<TRecipe, TList> (TList recipes, Stockpile pile)
        where TRecipe : Recipe
        where TList : IList<TRecipe>
    {
        RecipeMatch<TRecipe> result;
        result = new RecipeMatch<TRecipe> ();

        RecipeStorage.PlayerRecipeStorage playerStorage = RecipeStorage.GetPlayerStorage (pile.Owner);

        int maxPriority = int.MinValue;

        //iterate over the recipes to find the craftable recipe(s) with the most priority
        //only allow recipes at this level or higher to be crafted
        int recipesCount = recipes.Count;
        for (int i = 0; i < recipesCount; i++)
        {
            TRecipe currentRecipe = recipes [i];
            RecipeStorage.RecipeSetting s = playerStorage.GetRecipeSetting (currentRecipe.Name, currentRecipe);
            // A recipe counts as needed only when its priority is not below the highest craftable
            // priority seen so far, so which recipes are counted depends on list order.
            if (s.Priority >= maxPriority && currentRecipe.ShouldBeMade (pile, playerStorage) > 0)
            {
                result.NeededRecipesCount++;
                if (currentRecipe.CanBeMade (pile) > 0)
                {
                    if (s.Priority > maxPriority)
                    {
                        maxPriority = s.Priority;
                        // A higher craftable priority restarts the craftable count, so it only
                        // counts recipes at the top priority.
                        result.CraftableNeededRecipesCount = 1;
                    } else
                    {
                        result.CraftableNeededRecipesCount++;
                    }
                }
            }
        }

        //bail early
        if (result.NeededRecipesCount == 0)
        {
            result.MatchType = RecipeMatchType.AllDone;
            return result;
        }

        int position;
        if (result.CraftableNeededRecipesCount > 0)
        {
            // Picks one of the craftable top-priority recipes at random. The loop below must apply
            // the same checks so the index lines up with that count.
            position = Welremex.Random.Next (0, result.CraftableNeededRecipesCount);

            result.MatchType = RecipeMatchType.FoundCraftable;

            for (int i = 0; i < recipesCount; i++)
            {
                result.FoundRecipe = recipes [i];
                if (playerStorage.GetRecipeSetting (result.FoundRecipe.Name, result.FoundRecipe).Priority == maxPriority)
                {
                    result.FoundRecipeCount = result.FoundRecipe.ShouldBeMade (pile, playerStorage);
                    if (result.FoundRecipeCount > 0)
                    {
                        // The count is capped by what the stockpile can make right now.
                        result.FoundRecipeCount = Welremex.Math.Min (result.FoundRecipeCount, result.FoundRecipe.CanBeMade (pile));
                        if (result.FoundRecipeCount > 0)
                        {
                            if (position-- == 0)
                            {
                                return result;
                            }
                        }
                    }
                }
            }
            return result;
        } else
        {
            // When nothing is craftable, one needed recipe is picked at random, ignoring priority,
            // so its missing inputs can be gathered.
            position = Welremex.Random.Next (0, result.NeededRecipesCount);

            result.MatchType = RecipeMatchType.FoundMissingRequirements;

            for (int i = 0; i < recipesCount; i++)
            {
                result.FoundRecipe = recipes [i];
                result.FoundRecipeCount = result.FoundRecipe.ShouldBeMade (pile, playerStorage);
                if (result.FoundRecipeCount > 0)
                {
                    if (position-- == 0)
                    {
                        return result;
                    }
                }
            }
            return result;
        }
    }

    public static List<Recipe> LoadRecipes (string path)
    {
        var recipes = new List<Recipe> ();
        // The recipe file must hold a JSON array of recipe objects; a recipe without "name"
        // throws.
        var node = JSON.Deserialize (path);
        foreach (var child in node.LoopArray ())
        {
            recipes.Add (new Recipe (child));
        }
        return recipes;
    }

    public override string ToString ()
    {
        StringBuilder s = new StringBuilder ();
        s.Append ("(Recipe:{");
        for (int i = 0; i < requirements.Count; i++)
        {
            s.AppendFormat ("{0}*{1},", requirements [i].Amount, ItemTypes.IndexLookup.GetName (requirements [i].Type));
        }
        s.Append ("} --> {");
        for (int i = 0; i < results.Count; i++)
        {
            s.AppendFormat ("{0}*{1},", results [i].Amount, ItemTypes.IndexLookup.GetName (results [i].Type));
        }
        s.Append ("}}");
        return s.ToString ();
    }
}
