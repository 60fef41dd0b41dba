using Shared;

/// <summary>
/// One handler registered with ToolActionManager: which block it is keyed to (a type name, or
/// null for Anything) and what it runs on a click.
/// </summary>
public class ToolAction
{
	public enum TriggerType
	{
		Anything,
		HitType,
		SelectedType
	}

	public delegate void OnTriggerDelegate(ref PlayerClickedData data);

	public string triggerBlockType;

	public TriggerType triggerType;

	public OnTriggerDelegate onTrigger;

	/// <summary>
	/// ToolActionManager has already chosen the handlers for the click's hit and selected types, so
	/// this only runs the delegate.
	/// </summary>
	public void Process(ref PlayerClickedData data)
	{
		onTrigger(ref data);
	}
}
