namespace Solrevio.Model.SolrevioConfigInfo
{
    /// <summary>
    /// The ServiceModifier element of a service; nothing reads its content.
    /// </summary>
    public class ServiceModifier
    {
    }
}
