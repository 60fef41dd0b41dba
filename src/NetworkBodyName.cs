/*
 * A label component that is parented above a body, shows its name and turns every frame toward the
 * player's position.
 */
using UnityEngine;
using UnityEngine.UI;

public class NetworkBodyName : MonoBehaviour {
	private static GameObject prefab;

	private void Update()
	{
		LookAtPlayer();
	}

	private void LookAtPlayer()
	{
		Vector3 dif = PlayerBody.PositionFake - transform.position;
		// Looks at the point mirrored away from the player, so the forward axis points away from
		// the player.
		transform.LookAt(transform.position - dif, Vector3.up);
	}

	public static void AttachTo(GameObject networkBody, string name)
	{
		if (prefab == null)
		{
			prefab = Resources.Load<GameObject>("NetworkBodyNamePrefab");
		}

		GameObject nameObj = GameObject.Instantiate(prefab);
		nameObj.GetComponentInChildren<Text>(true).text = name;
		nameObj.transform.SetParent(networkBody.transform);
		nameObj.transform.localPosition = new Vector3(0, 1.2f, 0);
	}
}
