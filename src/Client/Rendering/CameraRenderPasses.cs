using UnityEngine;
using UnityEngine.Rendering;

namespace Client.Rendering
{
	/// <summary>
	/// On the game scene's main camera: each frame fills the camera's command buffer with the block
	/// lights of every light list, then the lights around the player (close pass), then the banner
	/// pass.
	/// </summary>
	public class CameraRenderPasses : MonoBehaviour
	{
		[SerializeField]
		private Material lightMaterial;

		private readonly Plane[] planes = new Plane[6];

		private readonly CommandBuffer buffer = new CommandBuffer { name = "Lights and banners" };

		private Camera view;

		private void Start()
		{
			view = GetComponent<Camera>();
			view.AddCommandBuffer(CameraEvent.AfterLighting, buffer);
		}

		private void LateUpdate()
		{
			buffer.Clear();
			Welremex.Math.CalculateFrustumPlanes(planes, view);
			Vector3 playerPos = PlayerBody.PositionFake;
			foreach (CustomLightSystem.LightList list in CustomLightSystem.Instance.Lists)
			{
				list.Render(true, planes, buffer, playerPos, GameManager.Instance.UnitySphere, lightMaterial);
			}
			CustomLightSystem.LightList.DrawClosePass(buffer, lightMaterial, playerPos);
			BannerRenderer.RenderPass(true, planes, buffer, playerPos);
		}
	}
}
