/*
 * Keeps two global lists of crafting recipes, default and optional, plus a per-player set of
 * unlocked optional recipe names, and sends each player the recipes they may craft. ReadRecipes
 * fills both lists at load from gamedata/crafting.json, registering each recipe in RecipeStorage
 * first and keeping only the ones it accepts. UnlockOptionalRecipe records a name and at once
 * resends the full list. SendRecipes writes a message type, a count, every default recipe, then
 * each unlocked optional recipe in OptionalRecipes order.
 */
using Welremex;
using Welremex.JSON;
using Welremex.Threading;
using static Players;
using System.Collections.Generic;
using static ModLoader;

[ModManagerAttribute]
public static class RecipePlayer
{
    public static List<Recipe> DefaultRecipes = new List<Recipe>();
    public static List<Recipe> OptionalRecipes = new List<Recipe>();
    /// <summary>
    /// Holds recipe names, not Recipe objects; a player gets an entry only when
    /// UnlockOptionalRecipe is first called for them, so every lookup must allow a missing key.
    /// </summary>
    public static Dictionary<Player, HashSet<string>> UnlockedRecipesPerPlayer = new Dictionary<Player, HashSet<string>>();

    /// <summary>
    /// Unlike ReadRecipes, these adders do not register the recipe in RecipeStorage, so a duplicate
    /// name is not refused here.
    /// </summary>
    public static void AddDefaultRecipe(Recipe recipe)
    {
        DefaultRecipes.Add(recipe);
    }

    public static void AddOptionalRecipe(Recipe recipe)
    {
        OptionalRecipes.Add(recipe);
    }

    public static void UnlockOptionalRecipe(Player player, string name)
    {
        HashSet<string> unlockedRecipes;
        if(!UnlockedRecipesPerPlayer.TryGetValue(player, out unlockedRecipes))
        {
            UnlockedRecipesPerPlayer[player] = unlockedRecipes = new HashSet<string>();
        }
        unlockedRecipes.Add(name);
        // The whole list is resent even when the name was already unlocked or matches no optional
        // recipe.
        SendRecipes(player);
    }

    public static void SendRecipes(Player player)
    {
        if(player.ShouldSendData)
        {
            HashSet<string> unlockedRecipes;
            int optionalToSend = 0;
            if(UnlockedRecipesPerPlayer.TryGetValue(player, out unlockedRecipes))
            {
                for(int i = 0; i < OptionalRecipes.Count; i++)
                {
                    if(unlockedRecipes.Contains(OptionalRecipes[i].Name))
                    {
                        optionalToSend++;
                    }
                }
            }
            using (ByteBuilder bb = ByteBuilder.Get())
            {
                bb.Write((ushort)General.Networking.ClientMessageType.ReceiveCraftingRecipes);
                // The count must precede the recipe bytes, which is why unlocked optionals are
                // counted first; 3 defaults and 2 unlocked out of 5 optionals give 5.
                bb.Write(DefaultRecipes.Count + optionalToSend);
                for (int i = 0; i < DefaultRecipes.Count; i++)
                {
                    DefaultRecipes[i].ToBytesPlayerCraftable(bb);
                }
                // A zero count also covers a player with no set, for whom unlockedRecipes is null.
                if(optionalToSend > 0)
                {
                    for (int i = 0; i < OptionalRecipes.Count; i++)
                    {
                        if (unlockedRecipes.Contains(OptionalRecipes[i].Name))
                        {
                            OptionalRecipes[i].ToBytesPlayerCraftable(bb);
                        }
                    }
                }

                NetworkWrapper.Send(bb.ToArray(), player, NetworkMessageReliability.Reliable);
            }
        }
    }

    [ModCallback(EModCallbackType.AfterItemTypesDefined, "welremex.server.recipeplayerload")]
    [ModCallbackProvidesFor("welremex.server.loadresearchables")]
    static void ReadRecipes()
    {
        JSONNode root;
        if(JSON.Deserialize("gamedata/crafting.json", out root, true))
        {
            foreach (JSONNode node in root.LoopArray())
            {
                Recipe recipe = new Recipe(node);

                // AddRecipe refuses a name already registered, so a repeated name in the file is
                // logged and left out of both lists.
                if (RecipeStorage.AddRecipe(recipe))
                {
                    if(recipe.IsOptional)
                    {
                        OptionalRecipes.Add(recipe);
                    }
                    else
                    {
                        DefaultRecipes.Add(recipe);
                    }
                }
            }
        }
    }
}
