// Stand-in of the standard assets' image effect UnderwaterFog (a camera fog effect); it keeps its settings, nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class UnderwaterFog : MonoBehaviour
	{
		public float startDistance;
	}
}
