/*
 * Keeps the level-progression settings, starting experience and level rise speed, in PlayerPrefs,
 * encrypted with B64X under CurrencyExpManager.expPswd. Start writes defaults only for missing
 * keys and then subscribes to RemoteSettings.Updated. Each update reads the remote values and
 * compares them with the stored ones. When they differ it sets a flag and keeps the old encrypted
 * strings under the "Prev" keys, then overwrites the current values. OnDestroy unsubscribes, so a
 * destroyed instance stops receiving updates.
 */
using UnityEngine;

public class RemoteSettingsManager : MonoBehaviour {

    public static int defaultAppVersion = 1;
    public static int defaultStartExpCount = 5000;
    public static float defaultLevelRiseSpeed = 1.08f;

    public static string progrConstCountK = "ProgrConstCountK";
    public static string progrConstSpeedK = "ProgrConstSpeedK";

    public static string prevProgrConstCountK = "PrevProgrConstCountK";
    public static string prevProgrConstSpeedK = "PrevProgrConstSpeedK";
    public static string levSettingsUpdatedK = "LevSettingsUpdatedK";

    public static bool versionChecked;

    public static int appVersion { get; private set; }

    private void Start()
    {
        SetDefaultValues();

        RemoteSettings.Updated += HandleRemoteUpdate;
    }

    private void OnDestroy()
    {
        RemoteSettings.Updated -= HandleRemoteUpdate;
    }

    /// <summary>
    /// Values that already exist are kept, so only a store without these keys gets 5000 and 1.08.
    /// </summary>
    private void SetDefaultValues()
    {
        string strI = null;
        string str = null;
        string cryptStr = null;

        appVersion = defaultAppVersion;
        defaultStartExpCount = 5000;
        defaultLevelRiseSpeed = 1.08f;
            
        if (!PlayerPrefs.HasKey(progrConstCountK)){ 
            strI = defaultStartExpCount.ToString();
            // A fixed string key is used rather than B64X.Key because B64X.Key changes every run,
            // and stored values must still decode later.
            cryptStr = Assets.Scripts.Common.B64X.Encrypt(strI, CurrencyExpManager.expPswd);
            PlayerPrefs.SetString(progrConstCountK, cryptStr);
        }
        if (!PlayerPrefs.HasKey(progrConstSpeedK)){
            str = defaultLevelRiseSpeed.ToString();
            cryptStr = Assets.Scripts.Common.B64X.Encrypt(str, CurrencyExpManager.expPswd);
            PlayerPrefs.SetString(progrConstSpeedK, cryptStr);
        }

        PlayerPrefs.Save();
    }

    private void HandleRemoteUpdate()
    {
        int startExpCount = 0;
        float levelRiseSpeed = 0;

        string strOldCountSettings = null;
        string strOldSpeedSettings = null;
        string strDecSettings = null;

        string str = null;

        string cryptStr = null;

        appVersion = RemoteSettings.GetInt("AppVersionAndroid", defaultAppVersion);
        startExpCount = RemoteSettings.GetInt("StartLevelExpAndroid", defaultStartExpCount);
        levelRiseSpeed = RemoteSettings.GetFloat("LevelRiseSpeedAndroid", defaultLevelRiseSpeed);
        // A remote speed outside the range 1 to 1.29 is clamped, so 1.5 becomes 1.29 and 0.9
        // becomes 1.
        levelRiseSpeed = Mathf.Clamp(levelRiseSpeed, 1f, 1.29f);

        int currentExpCount;
        float currentLevelRiseSpeed;

        if (PlayerPrefs.HasKey(progrConstCountK))
        {
            strOldCountSettings = PlayerPrefs.GetString(progrConstCountK);
            strDecSettings = Assets.Scripts.Common.B64X.Decrypt(strOldCountSettings, CurrencyExpManager.expPswd);

            // If the key is missing or the decrypted text does not parse, the default is used, so
            // the comparison below then checks against the defaults.
            bool intParsed = int.TryParse(strDecSettings, out currentExpCount);

            if (!intParsed) {
                currentExpCount = defaultStartExpCount;
            }
        }
        else {
            currentExpCount = defaultStartExpCount;
        }

        if (PlayerPrefs.HasKey(progrConstSpeedK))
        {
            strOldSpeedSettings = PlayerPrefs.GetString(progrConstSpeedK);
            strDecSettings = Assets.Scripts.Common.B64X.Decrypt(strOldSpeedSettings, CurrencyExpManager.expPswd);

            bool floatParsed = float.TryParse(strDecSettings, out currentLevelRiseSpeed);

            if (!floatParsed)
            {
                currentLevelRiseSpeed = defaultLevelRiseSpeed;
            }
        }
        else {
            currentLevelRiseSpeed = defaultLevelRiseSpeed;
        }



        // A difference in either value sets levSettingsUpdatedK to 1 and saves the previous
        // encrypted strings. For example, a stored 5000 against a remote 6000 triggers this. The
        // saved strings are null for any key that was absent.
        if (startExpCount != currentExpCount || levelRiseSpeed != currentLevelRiseSpeed)
        {
            PlayerPrefs.SetInt(levSettingsUpdatedK, 1);
            PlayerPrefs.SetString(prevProgrConstCountK, strOldCountSettings);
            PlayerPrefs.SetString(prevProgrConstSpeedK, strOldSpeedSettings);
            PlayerPrefs.Save();
        }

        // The new values are written every time, even when nothing changed.
        str = startExpCount.ToString();
        cryptStr = Assets.Scripts.Common.B64X.Encrypt(str, CurrencyExpManager.expPswd);
        PlayerPrefs.SetString(progrConstCountK, cryptStr);

        str = levelRiseSpeed.ToString();
        cryptStr = Assets.Scripts.Common.B64X.Encrypt(str, CurrencyExpManager.expPswd);
        PlayerPrefs.SetString(progrConstSpeedK, cryptStr);

        PlayerPrefs.Save();

        Debug.Log("Recieved remote settings: App version: " + appVersion + " startExpCount: " + startExpCount + " levelRiseSpeed: " + levelRiseSpeed);
    }
}
