using System.Collections.Generic;
using Welremex;

namespace Crafting
{
	/// <summary>
	/// A recipe the player can craft from the inventory (the server's player craftable recipes).
	/// </summary>
	public class Recipe
	{
		public static List<Recipe> Recipes = new List<Recipe>();

		public InventoryItem Output;
		public List<InventoryItem> Requirements = new List<InventoryItem>();

		/// <summary>
		/// S->C ReceiveCraftingRecipes: s32 n, then per recipe u16 type, s32 amount made, s32
		/// count, (u16 type, s32 amount) x count required. Replaces the list.
		/// </summary>
		public static void ReceiveRecipes(ByteReader reader)
		{
			List<Recipe> recipes = new List<Recipe>();
			for (int i = reader.ReadS32(); i > 0; i--)
			{
				Recipe recipe = new Recipe();
				recipe.Output = new InventoryItem(reader);
				for (int j = reader.ReadS32(); j > 0; j--)
				{
					recipe.Requirements.Add(new InventoryItem(reader));
				}
				recipes.Add(recipe);
			}
			Recipes = recipes;
		}

		/// <summary>
		/// Takes the requirements once, only when the inventory holds all of them.
		/// </summary>
		public bool TakeRequirementsFromInventory()
		{
			return TakeRequirements(1) == 1;
		}

		/// <summary>
		/// Takes the requirements as many times as the inventory allows and one stack of the
		/// output holds; returns that count (0 takes nothing).
		/// </summary>
		public int TakeRequirementsFromInventoryStacked()
		{
			return TakeRequirements(Math.Max(1, ItemTypes.GetType(Output.Type).MaxStackSize / Output.Amount));
		}

		int TakeRequirements(int maxTimes)
		{
			int times = maxTimes;
			for (int i = 0; i < Requirements.Count; i++)
			{
				times = Math.Min(times, Inventory.GetAmount(Requirements[i].Type) / Requirements[i].Amount);
			}
			if (times > 0)
			{
				for (int i = 0; i < Requirements.Count; i++)
				{
					Inventory.Subtract(Requirements[i].Type, Requirements[i].Amount * times);
				}
			}
			return times;
		}
	}
}
