/*
 * Shows whole seconds elapsed on the connection screen, counting from when the component was
 * created.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.ConnectionScreen
{
	internal class Timer : MonoBehaviour
	{
		[SerializeField]
		private Text timerText = null;

		/// <summary>
		/// Starts when the object is constructed, before Start.
		/// </summary>
		private Stopwatch timer = Stopwatch.StartNew();

		private int lastSecondPrinted;

		private void Start()
		{
			timerText.text = "0";
		}

		private void Update()
		{
			// The text is rewritten only when the whole second changes, not on every frame.
			if ((int)timer.Elapsed.TotalSeconds != lastSecondPrinted)
			{
				lastSecondPrinted = (int)timer.Elapsed.TotalSeconds;
				timerText.text = lastSecondPrinted.ToString();
			}
		}
	}
}
