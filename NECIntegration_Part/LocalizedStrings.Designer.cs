/// <summary>
/// Contains resources.
/// </summary>
#pragma warning disable 1591
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class LocalizedStrings
{
	/// <summary>
	/// Stores the resource manager.
	/// </summary>
	private static global::System.Resources.ResourceManager resourceManager;

	/// <summary>
	/// Stores culture info.
	/// </summary>
	private static global::System.Globalization.CultureInfo resourceCulture;

	/// <summary>
	/// Initializes a new instance of the <see cref="LocalizedStrings"/> class.
	/// </summary>
	internal LocalizedStrings()
    {
    }
    
    /// <summary>
    /// Returns the cached ResourceManager instance used by this class.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager()
    {
        if (object.ReferenceEquals(resourceManager, null))
        {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EnterpriseHub.IntegrationParts.JalribexNEC.main", typeof(LocalizedStrings).Assembly);
            resourceManager = temp;
        }

        return resourceManager;
    }

	/// <summary>
	/// Gets the culture info to resolve strings.
	/// </summary>
	internal static global::System.Globalization.CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	/// <summary>
	/// Sets the culture info to resolve strings.
	/// </summary>
	internal static void SetResourceCulture(global::System.Globalization.CultureInfo value)
	{
		resourceCulture = value;
	}
}
#pragma warning restore 1591
