/*
 * Holds one CAD's install directory, version and extra Elybatch entries, which SolrevioComponent
 * merges into its ElybatchConfig.
 */
using System.Collections.Generic;

namespace Solrevio.Model
{
    public class CadConfiguration
    {
        public string CadInstallationDirectory { get; set; }

        public string CadVersion { get; set; }

        public Dictionary<string, string> ElybatchConfig { get; set; }

        public CadConfiguration()
        {
        }
    }
}
