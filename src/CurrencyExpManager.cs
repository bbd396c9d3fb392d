/// <summary>
/// Exposes a single public static string that any code can read or reassign.
/// </summary>
public class CurrencyExpManager
{
    public static string expPswd = "xpLevelSettingsKey";
}
