// Stand-in of Unity's engine API: UnityEngine.MonoBehaviour, a script component that receives the player loop's messages.
namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool enabledSent;
		internal bool started;

		internal override void Attach(GameObject go)
		{
			awoken = false;
			enabledSent = false;
			started = false;
			base.Attach(go);
			PlayerLoopHost.Register(this);
		}

		internal override void EnabledChanged()
		{
			Refresh();
		}

		// Awake once the object is first active; OnEnable/OnDisable as active and enabled change.
		internal void Refresh()
		{
			if (destroyed)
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

		internal bool Runs
		{
			get { return started && enabledSent && !destroyed; }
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
