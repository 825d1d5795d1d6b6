/// <summary>
/// Holds only an empty parameterless constructor, with no state or behaviour.
/// </summary>
internal sealed class Bootstrap
{
	public Bootstrap()
	{
	}
}
