/*
 * Describes one service component and derives the Elybatch settings it needs. The constructor
 * takes the service's parameter section from a SolrevioConfiguration, building one from the
 * deserialized config setting when null is passed, and wraps it in ParameterSet. CadConfiguration,
 * assigned later, supplies the install directory and extra keys, and ElybatchConfig combines both
 * through the CAD ID guessed from the service ID. Nested components in InternalComponentList
 * follow configuration changes through SetSolrevioConfiguration.
 */
using System.Collections.Generic;
using System.IO;

namespace Solrevio.Model
{
    public class SolrevioComponent
    {
        public static class ServiceIdDefinition
        {
            public const string Dek = "dek";

            public const string CatiaV5Writer = "catiav52enf";

            /// <summary>
            ///     CATIA V5 読込用コンポーネント
            /// </summary>
            public const string CatiaV5Reader = "enf2catiav5";

            public const string CreoWriter = "proe2enf";

            public const string NxWriter = "nx2enf";

            public const string JtWriter = "jt2enf";

            public const string SolidWorksReader = "enf2sw";

            /// <summary>
            ///     MDT読込み用コンポーネント
            /// </summary>
            public const string MdtReader = "enf2mdt";

            public const string JtReader = "enf2jt";

            public const string StepReader = "enf2step";
        }

        private readonly string _serviceId;

        /// <summary>
        /// One dictionary for the component's lifetime; the ElybatchConfig getter refills and
        /// returns this same instance, so a reference kept by a caller changes on the next read.
        /// </summary>
        private readonly Dictionary<string, string> _elybatchConfig;

        private SolrevioConfiguration _solrevioConfiguration;

        /// <summary>
        /// While null, ElybatchConfig returns an empty dictionary.
        /// </summary>
        private CadConfiguration _cadConfiguration;

        /// <summary>
        ///     サービスID
        /// </summary>
        public string ServiceId
        {
            get { return _serviceId; }
        }

        public bool IsDefaultCadVersion { get; set; }

        public CadConfiguration CadConfiguration
        {
            get { return _cadConfiguration; }
            set { _cadConfiguration = value; }
        }

        /// <summary>
        /// Replaces the value of an existing key in ParameterSet or appends a new entry.
        /// </summary>
        public void OverwriteParameter(string key, string value)
        {
            ParameterSet.OverwriteParameter(key, value);
        }

        /// <summary>
        ///     [PARAMETER] セクション
        /// </summary>
        public SolrevioParameterSet ParameterSet { get; set; }

        /// <summary>
        /// The getter rebuilds the entries every time it is read, and the setter ignores
        /// assignments. Keys written by earlier reads are cleared first, so none is left over from
        /// a configuration that was replaced since.
        /// </summary>
        public IDictionary<string, string> ElybatchConfig
        {
            get
            {
                _elybatchConfig.Clear();
                // Both configurations are needed; otherwise the just-cleared, empty dictionary is
                // returned.
                if (_cadConfiguration != null && _solrevioConfiguration != null)
                {
                    var cadId = _solrevioConfiguration.GuessCadIdByServiceId(_serviceId);
                    var dir = _cadConfiguration.CadInstallationDirectory;

                    // The install directory goes under a key chosen by CAD ID: Path_Translator for
                    // CATIA V5, Cad_Start_Cmd for Creo, Cad_Install_Dir for any other ID,
                    // including null when GuessCadIdByServiceId finds none.
                    if (cadId == CadId.CatiaV5 || cadId == CadId.CatiaV5Cf)
                    {
                        _elybatchConfig["Path_Translator"] = dir;
                    }
                    else if (cadId == CadId.Creo || cadId == CadId.CreoCf)
                    {
                        _elybatchConfig["Cad_Start_Cmd"] = dir;
                    }
                    else if (cadId == CadId.CreoElementsDirect)
                    {
                        _elybatchConfig["Path_Translator"] = dir;
                        string command;
                        // A configured Cad_Start_Cmd wins; otherwise dir C:\CAD gives
                        // C:\CAD\SolidDesigner.exe, and an empty dir sets no command.
                        if (_cadConfiguration.ElybatchConfig != null && _cadConfiguration.ElybatchConfig.TryGetValue("Cad_Start_Cmd", out command))
                        {
                            _elybatchConfig["Cad_Start_Cmd"] = command;
                        }
                        else if (!string.IsNullOrEmpty(dir))
                        {
                            _elybatchConfig["Cad_Start_Cmd"] = Path.Combine(dir, "SolidDesigner.exe");
                        }
                    }
                    else
                    {
                        _elybatchConfig["Cad_Install_Dir"] = dir;
                    }

                    // 特殊な設定が必要な場合に上書きする
                    if (_cadConfiguration.ElybatchConfig != null)
                    {
                        // Copied last, so these entries replace any key set above, e.g. a
                        // configured Cad_Install_Dir overrides the install directory.
                        foreach (var item in _cadConfiguration.ElybatchConfig)
                        {
                            _elybatchConfig[item.Key] = item.Value;
                        }
                    }
                }

                return _elybatchConfig;
            }
            set { }
        }

        /// <summary>
        /// ParameterSet is built from the section known to this configuration at construction;
        /// SetSolrevioConfiguration does not rebuild it.
        /// </summary>
        public SolrevioComponent(string serviceId, SolrevioConfiguration solrevioConfiguration)
        {
            if (solrevioConfiguration == null)
            {
                solrevioConfiguration = new SolrevioConfiguration(SolrevioConfigSetting.ConfigSetting.Deserialize());
            }

            _serviceId = serviceId;
            _solrevioConfiguration = solrevioConfiguration;
            _elybatchConfig = new Dictionary<string, string>();
            ParameterSet = new SolrevioParameterSet(solrevioConfiguration.GetParameterSectionByServiceId(serviceId));
            InternalComponentList = new List<SolrevioComponent>();
        }

        public List<SolrevioComponent> InternalComponentList { get; set; }

        /// <summary>
        /// Recurses through InternalComponentList, so nested components at every level switch to
        /// the same configuration.
        /// </summary>
        public void SetSolrevioConfiguration(SolrevioConfiguration configuration)
        {
            _solrevioConfiguration = configuration;
            if (InternalComponentList != null)
            {
                foreach (var component in InternalComponentList)
                {
                    component.SetSolrevioConfiguration(configuration);
                }
            }
        }
    }
}
