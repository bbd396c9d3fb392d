/// <summary>
/// Static session data. SessionId is one random GUID, written as 32 digits without hyphens.
/// </summary>
public class SceneLoader
{
    public static int networkIdConst;
    public static string GameName;
    public static readonly string SessionId = System.Guid.NewGuid().ToString("N");

    public static int NetworkDNSConst()
    {
        return 0;
    }
}
