using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Welremex;

namespace ColonySurvival.Client.UI.Ingame
{
	/// <summary>
	/// Shows the colony's crafting limits of one limit type (a crafting block's recipes), as the
	/// server sends them on request.
	/// </summary>
	public class PopupCraftingLimit : Popup
	{
		public class LimitRecipe
		{
			public string Name;
			public List<InventoryItem> Requirements = new List<InventoryItem>();
			public List<InventoryItem> Results = new List<InventoryItem>();
			public int Limit;
			public int Priority;
		}

		public static readonly List<LimitRecipe> Recipes = new List<LimitRecipe>();

		private static string desiredType;
		private static bool isDirty;

		[SerializeField]
		private Text recipesText;
		[SerializeField]
		private Transform entriesParent;

		/// <summary>
		/// Asks the server for the limits of the given limit type (C->S RequestLimits).
		/// </summary>
		public static void SetDesiredType(string limitType)
		{
			desiredType = limitType;
			Recipes.Clear();
			isDirty = true;
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((ushort)General.Networking.ServerMessageType.RequestLimits);
				builder.Write(limitType);
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
		}

		/// <summary>
		/// C->S SetCraftingLimit: string recipe name, s32 limit, s32 priority; then asks for the
		/// limits again, so the popup shows what the server kept.
		/// </summary>
		public static void SetLimit(string recipeName, int limit, int priority)
		{
			using (ByteBuilder builder = ByteBuilder.Get())
			{
				builder.Write((ushort)General.Networking.ServerMessageType.SetCraftingLimit);
				builder.Write(recipeName);
				builder.Write(limit);
				builder.Write(priority);
				ClientWrapper.Send(builder.ToArray(), NetworkMessageReliability.ReliableWithBuffering);
			}
			SetDesiredType(desiredType);
		}

		/// <summary>
		/// S->C ReceiveLimits: s32 n, then per recipe string name, s32 count + items required,
		/// s32 count + items made, s32 limit, s32 priority.
		/// </summary>
		public static void ReceiveLimits(ByteReader reader)
		{
			Recipes.Clear();
			int count = reader.ReadS32();
			for (int i = 0; i < count; i++)
			{
				LimitRecipe recipe = new LimitRecipe();
				recipe.Name = reader.ReadString();
				for (int j = reader.ReadS32(); j > 0; j--)
				{
					recipe.Requirements.Add(new InventoryItem(reader));
				}
				for (int j = reader.ReadS32(); j > 0; j--)
				{
					recipe.Results.Add(new InventoryItem(reader));
				}
				recipe.Limit = reader.ReadS32();
				recipe.Priority = reader.ReadS32();
				Recipes.Add(recipe);
			}
			isDirty = true;
		}

		public override string GetPopupIdentifier()
		{
			return "CraftingLimits";
		}

		void Update()
		{
			if (!isDirty)
			{
				return;
			}
			isDirty = false;
			StringBuilder text = new StringBuilder(desiredType).Append('\n');
			for (int i = 0; i < Recipes.Count; i++)
			{
				text.AppendFormat("{0}: limit {1}, priority {2}\n", Recipes[i].Name, Recipes[i].Limit, Recipes[i].Priority);
			}
			recipesText.text = text.ToString();
			// One entry per recipe, its limit and priority inputs; ending an edit sends both.
			ListEntry.Clear(entriesParent);
			for (int i = 0; i < Recipes.Count; i++)
			{
				LimitRecipe recipe = Recipes[i];
				GameObject entry = ListEntry.Add(entriesParent, recipe.Name, recipe.Name, null);
				InputField limit = NewInput(entry.transform, "Limit", recipe.Limit);
				InputField priority = NewInput(entry.transform, "Priority", recipe.Priority);
				UnityEngine.Events.UnityAction<string> send = delegate
				{
					int newLimit, newPriority;
					if (int.TryParse(limit.text, out newLimit) && int.TryParse(priority.text, out newPriority))
					{
						SetLimit(recipe.Name, newLimit, newPriority);
					}
				};
				limit.onEndEdit.AddListener(send);
				priority.onEndEdit.AddListener(send);
			}
		}

		static InputField NewInput(Transform parent, string name, int value)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent);
			InputField input = go.AddComponent<InputField>();
			input.text = value.ToString();
			return input;
		}
	}
}
