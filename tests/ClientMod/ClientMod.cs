using System.Collections.Generic;
using Server.Science;
using static ModLoader;

/// <summary>
/// The startup hook's class; it only has to exist for the runtime to load this assembly.
/// </summary>
internal class StartupHook
{
	public static void Initialize()
	{
	}
}

/// <summary>
/// A mod's content: a research topic and a crafting block's limit type with one recipe.
/// </summary>
[ModManager]
public class ClientMod : IResearchable
{
	[ModCallback(EModCallbackType.OnAddResearchables, "clienttests.addcontent")]
	static void AddContent()
	{
		ScienceManager.RegisterResearchable(new ClientMod());
		RecipeStorage.AddDefaultLimitTypeRecipe("test.bench", new Recipe("test.planks", new List<InventoryItem>(), new List<InventoryItem>()));
	}

	public string GetKey() { return "test.research"; }
	public string GetIcon() { return "gamedata/textures/icons/error.png"; }
	public IList<string> GetDependencies() { return null; }
	public IList<InventoryItem> GetScienceRequirements() { return new List<InventoryItem>(); }
	public int GetResearchIterationCount() { return 10; }
	public void OnResearchComplete(ScienceManagerPlayer manager, EResearchCompletionReason reason) { }
}
