/*
 * Finds the localized string for a uid reference in the scenario's i18n tables, using the Japanese
 * table for Japanese cultures and the English one otherwise. A missing entry falls back to
 * English, and failures return null instead of throwing.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace ScenarioParser
{
    public class I18nResolver : UidRefResolver
    {
        public I18nResolver(Scenario_definition scenarioDefinition, string uidRef, string cultureName)
            :base(scenarioDefinition, uidRef, cultureName)
        {
        }

        public override string Resolve()
        {
            CultureInfo cultureInfo;
            try
            {
                // An unrecognised culture name throws here and is reported as null.
                cultureInfo = new CultureInfo(cultureName);
            }
            catch
            {
                return null;
            }
            var language = cultureInfo.TwoLetterISOLanguageName;

            IDictionary<string, object> localizationDict;
            // Only Japanese has its own table; "fr-FR" gives "fr" and reads English.
            if (language == "ja")
            {
                localizationDict = scenarioDefinition.I18n.Ja;
            }
            else
            {
                localizationDict = scenarioDefinition.I18n.En;
            }

            if (localizationDict == null)
            {
                return null;
            }

            object localizedString = null;
            localizationDict.TryGetValue(uidRef, out localizedString);
            // A Japanese miss retries in English, unless the English table is null.
            if (localizedString == null && language != "en" && scenarioDefinition.I18n.En != null)
            {
                scenarioDefinition.I18n.En.TryGetValue(uidRef, out localizedString);
            }

            // Values that are not strings come back as null.
            return localizedString as string;
        }
    }
}
