/*
 * Pairs a service ID with the CAD version whose component path exists on disk.
 */
namespace Solrevio.Model
{
    public class InstalledService
    {
        public string ServiceId { get; set; }
        
        public string CadVersion { get; set; }
    }
}
