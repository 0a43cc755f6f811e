namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the connection definition service.
    /// </summary>
    public interface IConnectionDefinitionService : IService
    {
    }
}
