using System.Collections;

/// <summary>
/// A call tracked by the integration, including locally held calls.
/// </summary>
internal sealed class CallRecord
{
	public int Attempts;
	public bool IsActive;
	public string Label;
	public string Notes;
	private int number;
	private c state;
	private e direction;

	public CallRecord(int newCall, c newState, e newDir)
	{
		this.number = newCall;
		this.state = newState;
		this.direction = newDir;
		this.Attempts = 0;
		this.IsActive = false;
		this.Label = string.Empty;
		this.Notes = string.Empty;
		CallCount++;
		// Each record joins a static list that nothing here removes from, so it is never
		// collected.
		AllCalls.Add(this);
		// Held status is fixed at construction; nothing later adds or removes HeldCalls entries.
		if (newState == c.OnLocalHold)
		{
			HeldCalls.Add(this);
		}
	}

	private static ArrayList AllCalls = new ArrayList();
	private static ArrayList HeldCalls = new ArrayList();

	private static int CallCount = 0;

	//Render my object to a string for debug
	public override string ToString()
	{
		return string.Format("Number:{0}, State:{1}, Dir:{2}, ANI:{3}", number, direction, state, Label);
	}
}
