namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the team pass service.
    /// </summary>
    public interface ITeamPassService : IService
    {
    }
}
