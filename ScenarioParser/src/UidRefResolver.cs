/*
 * Resolves a uid reference in a scenario definition to a string. Create picks the resolver from
 * the uid type, internal_files or i18n, and throws for any other type. Resolve on the returned
 * object then looks the reference up in the definition passed in.
 */
using System.Linq;
using ComponentsParser;

namespace ScenarioParser
{
    public abstract class UidRefResolver
    {
        protected Scenario_definition scenarioDefinition;
        protected string uidType;
        protected string uidRef;
        protected string cultureName;

        protected UidRefResolver(Scenario_definition scenarioDefinition, string uidRef, string cultureName)
        {
            this.scenarioDefinition = scenarioDefinition;
            this.uidRef = uidRef;
            this.cultureName = cultureName;
        }


        public static UidRefResolver Create(
            Scenario_definition scenarioDefinition, string uidType, string uidRef, string culture)
        {
            switch (uidType)
            {
                case "internal_files":
                    return new InternalFileResolver(scenarioDefinition, uidRef, culture);
                case "i18n":
                    return new I18nResolver(scenarioDefinition, uidRef, culture);
                default:
                    // An unknown uid type throws System.Exception here, before any lookup is made.
                    throw new System.Exception(string.Format("Not supported uidType {0}", uidType));
            }
        }

        public abstract string Resolve();
    }

    public class InternalFileResolver : UidRefResolver
    {
        public InternalFileResolver(Scenario_definition scenarioDefinition, string uidRef, string cultureName)
            : base(scenarioDefinition, uidRef, cultureName)
        {
        }

        public override string Resolve()
        {
            // Returns null when the definition has no Internal_files list, no entry with a
            // matching Uid, or an entry whose Name is empty. The first match wins if several
            // entries share the Uid.
            Internal_files internalFile = scenarioDefinition.Internal_files?.
                FirstOrDefault(file => file.Uid == this.uidRef);
            if (internalFile == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(internalFile.Name))
            {
                return null;
            }
            if (string.IsNullOrEmpty(internalFile.Location))
            {
                return internalFile.Name;
            }
            // Location data and Name a.txt give data and a.txt joined by the platform separator.
            // An empty Location returns Name alone, and a rooted Name is returned as it is by
            // Path.Combine.
            return System.IO.Path.Combine(internalFile.Location, internalFile.Name);
        }
    }
}
