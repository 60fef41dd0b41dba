using ColonySurvival.Client.UI.Ingame;
using UnityEngine;
using UnityEngine.UI;
using Vector3Int = Welremex.Vector3Int;

namespace ColonySurvival.Client.Scenes.Ingame.FirstPerson
{
	/// <summary>
	/// The first person scene's entry point for tools and the player: opens popups, shows the
	/// selection size text, and highlights the hovered voxel for a while after a trigger.
	/// </summary>
	public class ManagementObject : MonoBehaviour
	{
		private static ManagementObject instance;

		[SerializeField]
		private Text selectionSizeText;

		private Vector3Int voxelSelection = Vector3Int.invalidPos;
		private double voxelSelectionTriggered = double.MinValue;

		void Awake()
		{
			instance = this;
		}

		void Update()
		{
			if (voxelSelection.IsValid && Welremex.Time.SecondsSinceStartDouble - voxelSelectionTriggered < SavedVariables.Get.VoxelSelectionShowTime)
			{
				Graphics.DrawMesh(GameManager.Instance.VoxelSelectionMesh, FloatingOrigin.RealToFake(voxelSelection.Vector), Quaternion.identity, GameManager.Instance.VoxelSelectionMaterial, 0, null, 0, null);
			}
		}

		public static void ActivatePopup(string identifier)
		{
			InGameMenu.Instance.ActivatePopup(identifier);
		}

		public static void ClosePopup()
		{
			InGameMenu.Instance.TryClosePopups();
		}

		/// <summary>
		/// Shows the highlight on the selected voxel for VoxelSelectionShowTime seconds.
		/// </summary>
		public static void TriggerVoxelSelection()
		{
			instance.voxelSelectionTriggered = Welremex.Time.SecondsSinceStartDouble;
		}

		public static void SetVoxelSelection(Vector3Int voxel)
		{
			instance.voxelSelection = voxel;
		}

		public static void ShowSelectionSize(bool show)
		{
			instance.selectionSizeText.gameObject.SetActive(show);
		}

		public static void SetSelectionText(string text)
		{
			instance.selectionSizeText.text = text;
		}
	}
}
