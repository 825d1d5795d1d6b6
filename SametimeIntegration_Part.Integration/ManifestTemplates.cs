/// <summary>
/// The jar manifest with which Sametime is launched: it puts the plug-in's install folder, given as
/// format argument {0} with forward slashes, on the class path of the Sametime plug-in.
/// </summary>
internal static class ManifestTemplates
{
    public static string GetManifestText()
    {
        return "Manifest-Version: 1.0\r\nClass-Path: file:/{0}/\r\n";
    }
}
