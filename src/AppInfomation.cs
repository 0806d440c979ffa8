/*
 * Detects the running platform and device language once in Awake and stores them as an OS value, a
 * country code and a numeric country index for other code to read. The market field is serialized
 * and keeps its inspector value except on iPhone, where it is forced to APPSTORE.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public enum OS
{
    Android, IOS, ETC
}

public enum Market
{
    ONESTORE, APPSTORE, GOOGLEPLAY
}

public enum CountryCode
{
    Korea, USA, Japan, Germany, Russia, France, Spain, Italy, Indonesia, Thailand, Taiwan, Turkey, Portugal, ETC
}

public class AppInfomation : Singleton<AppInfomation>
{
    public ObscuredFloat version = 1.0f;

    public Market market;
    /// <summary>
    /// The NonSerialized fields are not saved with the object, so their values come only from
    /// Awake.
    /// </summary>
    [NonSerialized]
    public OS os;
    [NonSerialized]
    public CountryCode countryCode;
    [NonSerialized]
    public ObscuredInt countryIndex;

    void Awake()
    {
        // Application.platform is checked at runtime, so in the Editor the default branch sets
        // OS.ETC.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                os = OS.Android;

                break;

            case RuntimePlatform.IPhonePlayer:
                os = OS.IOS;
                market = Market.APPSTORE;

                break;

            default:
                os = OS.ETC;

                break;
        }

        // For every mapped language, countryIndex follows the CountryCode declaration order, from
        // Korea 0 through Portugal 12.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Korean:
                countryCode = CountryCode.Korea;
                countryIndex = 0;
                break;

            case SystemLanguage.English:
                countryCode = CountryCode.USA;
                countryIndex = 1;
                break;

            case SystemLanguage.Japanese:
                countryCode = CountryCode.Japan;
                countryIndex = 2;
                break;

            case SystemLanguage.German:
                countryCode = CountryCode.Germany;
                countryIndex = 3;
                break;

            case SystemLanguage.Russian:
                countryCode = CountryCode.Russia;
                countryIndex = 4;
                break;

            case SystemLanguage.French:
                countryCode = CountryCode.France;
                countryIndex = 5;
                break;

            case SystemLanguage.Spanish:
                countryCode = CountryCode.Spain;
                countryIndex = 6;
                break;

            case SystemLanguage.Italian:
                countryCode = CountryCode.Italy;
                countryIndex = 7;
                break;

            case SystemLanguage.Indonesian:
                countryCode = CountryCode.Indonesia;
                countryIndex = 8;
                break;

            case SystemLanguage.Thai:
                countryCode = CountryCode.Thailand;
                countryIndex = 9;
                break;

            // Only Traditional Chinese is mapped, to Taiwan; other Chinese variants fall through
            // to the default case.
            case SystemLanguage.ChineseTraditional:
                countryCode = CountryCode.Taiwan;
                countryIndex = 10;
                break;

            case SystemLanguage.Turkish:
                countryCode = CountryCode.Turkey;
                countryIndex = 11;
                break;

            case SystemLanguage.Portuguese:
                countryCode = CountryCode.Portugal;
                countryIndex = 12;
                break;

            // Unlisted languages get ETC but countryIndex 1, the same index as English, so a
            // device set to Vietnamese reads index 1 rather than ETC's enum position 13.
            default:
                countryCode = CountryCode.ETC;
                countryIndex = 1;

                break;
        }
    }
}
