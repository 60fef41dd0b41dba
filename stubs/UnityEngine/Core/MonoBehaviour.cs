// Stand-in of Unity's engine API: UnityEngine.MonoBehaviour, a script component that receives the player loop's messages.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool enabledSent;
		internal bool started;
		// Destroy was called: no more Update or collision messages, though the object goes at the frame's end.
		internal bool destroyCalled;

		internal override void Attach(GameObject go)
		{
			awoken = false;
			enabledSent = false;
			started = false;
			base.Attach(go);
			if (!go.isAsset)
				PlayerLoopHost.Register(this);
		}

		internal override void EnabledChanged()
		{
			Refresh();
		}

		// Awake once the object is first active; OnEnable/OnDisable as active and enabled change.
		// A scene's objects get theirs once the whole scene is built, so their fields are set by then, as in Unity.
		internal void Refresh()
		{
			if (destroyed || gameObject.isAsset || PlayerLoopHost.IsBeingBuilt(gameObject))
				return;
			if (!awoken && gameObject.activeInHierarchy)
			{
				awoken = true;
				Send("Awake");
			}
			bool on = !destroyed && enabled && gameObject.activeInHierarchy;
			if (on && !enabledSent)
			{
				enabledSent = true;
				Send("OnEnable");
			}
			else if (!on && enabledSent)
			{
				enabledSent = false;
				Send("OnDisable");
			}
		}

		// Runs the routine up to its first yield now, then on in the player loop after Update.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return PlayerLoopHost.StartCoroutine(this, routine);
		}

		internal bool Runs
		{
			get { return started && enabledSent && !destroyed && !destroyCalled; }
		}

		internal void Send(string message, params object[] args)
		{
			PlayerLoopHost.Send(this, message, args);
		}

		internal override void DestroyNow()
		{
			if (enabledSent)
			{
				enabledSent = false;
				Send("OnDisable");
			}
			if (awoken)
				Send("OnDestroy");
			base.DestroyNow();
		}
	}
}
