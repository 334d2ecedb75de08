/*
 * Translates between the FirstLookLocale enum and language tags in both directions. HeaderValues
 * gives each locale its Accept-Language string. CultureMap reverses that table and adds a few
 * regional aliases, so culture names can be looked up without regard to case. DetectSystemLocale
 * first tries the full UI culture name against CultureMap, then its two-letter language code, and
 * only then a switch on Unity's SystemLanguage. That switch has no arm for ES_ES, PT_PT, MS, UR or
 * HR, so those locales are reachable only through the culture lookups. Any unlisted language,
 * English included, yields EN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Fendezo.FirstLook
{
    /// <summary>
    /// Maps <see cref="FirstLookLocale"/> to the <c>Accept-Language</c> header value
    /// and detects the player's system locale from <see cref="Application.systemLanguage"/>.
    /// </summary>
    public static class FirstLookLocaleHelper
    {
        /// <summary>
        /// This is the source for both directions: ToHeaderValue reads it directly, and
        /// BuildCultureMap copies each pair reversed, so a locale added here becomes both sendable
        /// and detectable.
        /// </summary>
        private static readonly Dictionary<FirstLookLocale, string> HeaderValues = new()
        {
            [FirstLookLocale.EN] = "en",
            [FirstLookLocale.AR] = "ar",
            [FirstLookLocale.DE] = "de",
            [FirstLookLocale.ES] = "es",
            [FirstLookLocale.ES_ES] = "es-ES",
            [FirstLookLocale.FR] = "fr",
            [FirstLookLocale.HI] = "hi",
            [FirstLookLocale.ID] = "id",
            [FirstLookLocale.IT] = "it",
            [FirstLookLocale.JA] = "ja",
            [FirstLookLocale.KO] = "ko",
            [FirstLookLocale.MS] = "ms",
            [FirstLookLocale.PL] = "pl",
            [FirstLookLocale.PT] = "pt",
            [FirstLookLocale.PT_PT] = "pt-PT",
            [FirstLookLocale.RU] = "ru",
            [FirstLookLocale.TH] = "th",
            [FirstLookLocale.TR] = "tr",
            [FirstLookLocale.UR] = "ur",
            [FirstLookLocale.VI] = "vi",
            [FirstLookLocale.ZH] = "zh",
            [FirstLookLocale.ZH_TW] = "zh-TW",
            [FirstLookLocale.BG] = "bg",
            [FirstLookLocale.CS] = "cs",
            [FirstLookLocale.DA] = "da",
            [FirstLookLocale.EL] = "el",
            [FirstLookLocale.FI] = "fi",
            [FirstLookLocale.HR] = "hr",
            [FirstLookLocale.HU] = "hu",
            [FirstLookLocale.LT] = "lt",
            [FirstLookLocale.NL] = "nl",
            [FirstLookLocale.NO] = "no",
            [FirstLookLocale.RO] = "ro",
            [FirstLookLocale.SV] = "sv",
            [FirstLookLocale.UK] = "uk",
        };

        /// <summary>
        /// This must stay declared after HeaderValues, because static initializers run in text
        /// order and BuildCultureMap enumerates HeaderValues, which would still be null if this
        /// line came first.
        /// </summary>
        private static readonly Dictionary<string, FirstLookLocale> CultureMap = BuildCultureMap();

        private static Dictionary<string, FirstLookLocale> BuildCultureMap()
        {
            // Keys ignore case, so culture names match regardless of casing; for example, "ZH-tw"
            // and "zh-TW" both resolve to ZH_TW.
            var map = new Dictionary<string, FirstLookLocale>(StringComparer.OrdinalIgnoreCase);
            foreach (var kvp in HeaderValues)
                map[kvp.Value] = kvp.Key;

            // Regional aliases
            map["pt-BR"] = FirstLookLocale.PT;
            map["zh-CN"] = FirstLookLocale.ZH;
            // Without this alias, a zh-HK culture would miss the full-name lookup and fall back to
            // its two-letter code "zh", giving ZH instead of ZH_TW.
            map["zh-HK"] = FirstLookLocale.ZH_TW;
            map["zh-Hant"] = FirstLookLocale.ZH_TW;

            return map;
        }

        /// <summary>
        /// Returns the HTTP <c>Accept-Language</c> header value string for the given locale.
        /// </summary>
        public static string ToHeaderValue(FirstLookLocale locale)
        {
            // An enum value with no entry, such as an integer cast outside the defined members,
            // yields "en" rather than throwing.
            return HeaderValues.TryGetValue(locale, out var value) ? value : "en";
        }

        /// <summary>
        /// Detects the player's system locale from <see cref="Application.systemLanguage"/> and
        /// <see cref="CultureInfo.CurrentUICulture"/>.
        /// </summary>
        public static FirstLookLocale DetectSystemLocale()
        {
            // Try CultureInfo.CurrentUICulture first for more precise matching (e.g. "zh-CN", "pt-BR")
            var culture = CultureInfo.CurrentUICulture;
            // The exact name is tried first so that regional tags with their own locale win:
            // "pt-PT" gives PT_PT and "pt-BR" gives PT, while "de-AT" misses here and is retried
            // below as "de".
            if (CultureMap.TryGetValue(culture.Name, out var locale))
                return locale;

            // Try 2-letter ISO code
            if (CultureMap.TryGetValue(culture.TwoLetterISOLanguageName, out locale))
                return locale;

            // Fallback to Unity's SystemLanguage enum
            return Application.systemLanguage switch
            {
                SystemLanguage.Arabic => FirstLookLocale.AR,
                SystemLanguage.German => FirstLookLocale.DE,
                SystemLanguage.Spanish => FirstLookLocale.ES,
                SystemLanguage.French => FirstLookLocale.FR,
                SystemLanguage.Hindi => FirstLookLocale.HI,
                SystemLanguage.Indonesian => FirstLookLocale.ID,
                SystemLanguage.Italian => FirstLookLocale.IT,
                SystemLanguage.Japanese => FirstLookLocale.JA,
                SystemLanguage.Korean => FirstLookLocale.KO,
                SystemLanguage.Polish => FirstLookLocale.PL,
                SystemLanguage.Portuguese => FirstLookLocale.PT,
                SystemLanguage.Russian => FirstLookLocale.RU,
                SystemLanguage.Thai => FirstLookLocale.TH,
                SystemLanguage.Turkish => FirstLookLocale.TR,
                SystemLanguage.Vietnamese => FirstLookLocale.VI,
                SystemLanguage.Chinese => FirstLookLocale.ZH,
                SystemLanguage.ChineseTraditional => FirstLookLocale.ZH_TW,
                SystemLanguage.ChineseSimplified => FirstLookLocale.ZH,
                SystemLanguage.Bulgarian => FirstLookLocale.BG,
                SystemLanguage.Czech => FirstLookLocale.CS,
                SystemLanguage.Danish => FirstLookLocale.DA,
                SystemLanguage.Greek => FirstLookLocale.EL,
                SystemLanguage.Finnish => FirstLookLocale.FI,
                SystemLanguage.Hungarian => FirstLookLocale.HU,
                SystemLanguage.Lithuanian => FirstLookLocale.LT,
                SystemLanguage.Dutch => FirstLookLocale.NL,
                SystemLanguage.Norwegian => FirstLookLocale.NO,
                SystemLanguage.Romanian => FirstLookLocale.RO,
                SystemLanguage.Swedish => FirstLookLocale.SV,
                SystemLanguage.Ukrainian => FirstLookLocale.UK,
                _ => FirstLookLocale.EN,
            };
        }
    }
}
