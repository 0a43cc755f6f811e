namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the diagnostic service.
    /// </summary>
    public interface IDiagnosticService : IService
    {
    }
}
