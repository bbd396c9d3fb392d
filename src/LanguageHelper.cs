/*
 * Maps Unity's reported system language to a two-letter code string through a single switch,
 * defaulting to "en".
 */
using UnityEngine;

public class LanguageHelper
{
    //converts system language to ISO 639-1 codes
    public static string Get2LetterISOCodeFromSystemLanguage()
    {
        SystemLanguage language = Application.systemLanguage;

        // Any language without a case below falls through and returns this default.
        string toReturn = "en"; //English by default

        switch (language)
        {
            case SystemLanguage.Afrikaans:
                toReturn = "af"; 
                break;
            case SystemLanguage.Arabic:
                toReturn = "ar";
                break;
            case SystemLanguage.Basque:
                toReturn = "eu";
                break;
            case SystemLanguage.Belarusian:
                toReturn = "by";
                break;
            case SystemLanguage.Bulgarian:
                toReturn = "bg";
                break;
            case SystemLanguage.Catalan:
                toReturn = "ca";
                break;
            // Only this generic Chinese value has a case; any other SystemLanguage value without a
            // case returns "en".
            case SystemLanguage.Chinese:
                toReturn = "zh";
                break;
            case SystemLanguage.Czech:
                toReturn = "cs";
                break;
            case SystemLanguage.Danish:
                toReturn = "ds";
                break;
            case SystemLanguage.Dutch:
                toReturn = "nl";
                break;
            case SystemLanguage.English:
                toReturn = "en";
                break;
            case SystemLanguage.Estonian:
                toReturn = "et";
                break;
            case SystemLanguage.Faroese:
                toReturn = "fo";
                break;
            case SystemLanguage.Finnish:
                toReturn = "fi";
                break;
            case SystemLanguage.French:
                toReturn = "fr";
                break;
            case SystemLanguage.German:
                toReturn = "de";
                break;
            case SystemLanguage.Greek:
                toReturn = "el";
                break;
            case SystemLanguage.Hebrew:
                toReturn = "iw";
                break;
            case SystemLanguage.Hungarian:
                toReturn = "hu";
                break;
            case SystemLanguage.Icelandic:
                toReturn = "is";
                break;
            case SystemLanguage.Indonesian:
                toReturn = "in";
                break;
            case SystemLanguage.Italian:
                toReturn = "it";
                break;
            case SystemLanguage.Japanese:
                toReturn = "ja";
                break;
            case SystemLanguage.Korean:
                toReturn = "ko";
                break;
            case SystemLanguage.Latvian:
                toReturn = "lv";
                break;
            case SystemLanguage.Lithuanian:
                toReturn = "lt";
                break;
            case SystemLanguage.Norwegian:
                toReturn = "no";
                break;
            case SystemLanguage.Polish:
                toReturn = "pl";
                break;
            case SystemLanguage.Portuguese:
                toReturn = "pt";
                break;
            case SystemLanguage.Romanian:
                toReturn = "ro";
                break;
            case SystemLanguage.Russian:
                toReturn = "ru";
                break;
            // SerboCroatian gets a single combined code.
            case SystemLanguage.SerboCroatian:
                toReturn = "sh";
                break;
            case SystemLanguage.Slovak:
                toReturn = "sk";
                break;
            case SystemLanguage.Slovenian:
                toReturn = "sl";
                break;
            case SystemLanguage.Spanish:
                toReturn = "es";
                break;
            case SystemLanguage.Swedish:
                toReturn = "sv";
                break;
            case SystemLanguage.Thai:
                toReturn = "th";
                break;
            case SystemLanguage.Turkish:
                toReturn = "tr";
                break;
            case SystemLanguage.Ukrainian:
                toReturn = "uk";
                break;
            // Unknown is listed explicitly but gives the same result as the default.
            case SystemLanguage.Unknown:
                toReturn = "en";
                break;
            case SystemLanguage.Vietnamese:
                toReturn = "vi";
                break;                
        }

        // Never null, because the default is assigned before the switch runs.
        return toReturn;
    }
}
