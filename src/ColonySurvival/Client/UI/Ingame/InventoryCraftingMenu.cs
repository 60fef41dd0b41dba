using UnityEngine;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// The recipes the server sent, one entry each under this object; a click crafts the recipe
	/// into the hand.
	/// </summary>
	public class InventoryCraftingMenu : MonoBehaviour
	{
		private System.Collections.Generic.List<Crafting.Recipe> shown;

		void Update()
		{
			// ReceiveRecipes replaces the list, so a new list is a new set of recipes.
			if (shown == Crafting.Recipe.Recipes)
			{
				return;
			}
			shown = Crafting.Recipe.Recipes;
			ListEntry.Clear(transform);
			foreach (Crafting.Recipe recipe in shown)
			{
				string name = ItemTypes.IndexLookup.GetName(recipe.Output.Type);
				ListEntry.Add(transform, name, string.Format("{0} x{1}", name, recipe.Output.Amount), () => InventoryStockpileMenu.OnClickCrafting(recipe));
			}
		}
	}
}
