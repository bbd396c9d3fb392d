/*
 * Exercises save-data and settings helpers. SafePlayerPrefs spots edited keys against a stored
 * checksum. Item prices come per ArmoryManager.ItemType. RemoteSettingsManager writes encrypted
 * level-progression values to PlayerPrefs and replaces them on a remote update. The network checks
 * answer false off-device, and the system language maps to a two-letter code.
 */
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using Xunit;

public class SettingsAndChecksTests : SceneTest
{
    [Fact]
    public void SafePlayerPrefsNoticesAnEditedKeyAndAMissingChecksum()
    {
        PlayerPrefs.SetString("Coins", "10");
        // The constructor takes the current values of the listed keys as the reference, so an
        // unchanged Coins reads as unedited.
        var prefs = new SafePlayerPrefs("save", "Coins", "Gems");
        Assert.False(prefs.HasBeenEdited());

        PlayerPrefs.SetString("Coins", "99");
        Assert.True(prefs.HasBeenEdited());
        // A fresh instance over the same keys still sees the edit, so the reference is kept in
        // PlayerPrefs, not only in the object.
        Assert.True(new SafePlayerPrefs("save", "Coins", "Gems").HasBeenEdited());

        prefs.Save();
        // After Save, removing the CHECKSUM-prefixed key for this name is treated as an edit.
        PlayerPrefs.DeleteKey("CHECKSUMsave");
        Assert.True(prefs.HasBeenEdited());
    }

    [Fact]
    public void PricesComeFromTheListOfEachItemType()
    {
        // The same arguments 7 and 0 go to every type, so differences in the result come only from
        // the type.
        var prices = System.Enum.GetValues<ArmoryManager.ItemType>().Select(t => PriceChecker.CheckPrice(t, 7, 0));
        // Primary, Secondary, Special, PlayerModel, SuppotDrone, Material
        Assert.Equal(new[] { 25, 25, 25, 15, 20, 10 }, prices);
    }

    /// <summary>
    /// Reads a stored value back with the same password CurrencyExpManager uses, so assertions
    /// compare plain text.
    /// </summary>
    static string Stored(string key) => B64X.Decrypt(PlayerPrefs.GetString(key), CurrencyExpManager.expPswd);

    [Fact]
    public void RemoteSettingsStoreEncryptedDefaultsThenAClampedUpdateWithThePreviousValues()
    {
        Make("RemoteSettings", typeof(RemoteSettingsManager));
        // One frame lets the manager start and write the defaults into the empty keys.
        Engine.Frame(0.02f);
        string count = PlayerPrefs.GetString("ProgrConstCountK"), speed = PlayerPrefs.GetString("ProgrConstSpeedK");
        // The raw string equals a fresh encryption of 5000, so encryption gives the same output
        // for the same input and password.
        Assert.Equal(B64X.Encrypt("5000", CurrencyExpManager.expPswd), count);
        Assert.Equal("1.08", Stored("ProgrConstSpeedK"));

        RemoteSettings.Set("StartLevelExpAndroid", 6000);
        RemoteSettings.Set("LevelRiseSpeedAndroid", 2f);
        // The update carries 6000 and 2. The stored speed comes back as 1.29, not 2, so the speed
        // is limited. The earlier encrypted strings move to the Prev keys, and LevSettingsUpdatedK
        // becomes 1.
        RemoteSettings.RaiseUpdated();

        Assert.Equal("6000", Stored("ProgrConstCountK"));
        Assert.Equal("1.29", Stored("ProgrConstSpeedK"));
        Assert.Equal(1, PlayerPrefs.GetInt("LevSettingsUpdatedK"));
        Assert.Equal(count, PlayerPrefs.GetString("PrevProgrConstCountK"));
        Assert.Equal(speed, PlayerPrefs.GetString("PrevProgrConstSpeedK"));
    }

    [Fact]
    public void RemoteSettingsKeepStoredValuesAndFlagNothingWhenTheUpdateMatches()
    {
        PlayerPrefs.SetString("ProgrConstCountK", B64X.Encrypt("7000", CurrencyExpManager.expPswd));
        PlayerPrefs.SetString("ProgrConstSpeedK", B64X.Encrypt("1", CurrencyExpManager.expPswd));
        // Values seeded before the manager starts are kept, not overwritten by defaults.
        Make("RemoteSettings", typeof(RemoteSettingsManager));
        Engine.Frame(0.02f);
        Assert.Equal("7000", Stored("ProgrConstCountK"));

        RemoteSettings.Set("StartLevelExpAndroid", 7000);
        RemoteSettings.Set("LevelRiseSpeedAndroid", 0.5f);
        RemoteSettings.RaiseUpdated();

        Assert.Equal("1", Stored("ProgrConstSpeedK"));
        // The count matches the stored 7000 and the speed stays 1, so no update flag key is
        // written.
        Assert.False(PlayerPrefs.HasKey("LevSettingsUpdatedK"));
    }

    [Fact]
    public void IntegrityChecksRefuseWithoutAnAndroidDevice()
    {
        // Without an Android device all three checks answer false.
        Assert.False(PingChecker.CheckPing());
        Assert.False(DNSChecker.CheckDNS());
        Assert.False(DNSChecker.CheckTCPRoute());
    }

    [Theory]
    [InlineData(SystemLanguage.Russian, "ru")]
    [InlineData(SystemLanguage.Unknown, "en")]
    [InlineData(SystemLanguage.ChineseSimplified, "en")]
    public void LanguageCodeFollowsTheSystemLanguage(SystemLanguage language, string code)
    {
        // Russian maps to ru, while Unknown and ChineseSimplified both fall back to en.
        Application.systemLanguage = language;
        Assert.Equal(code, LanguageHelper.Get2LetterISOCodeFromSystemLanguage());
    }
}
