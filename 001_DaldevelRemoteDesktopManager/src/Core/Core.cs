namespace Core
{
    /// <summary>
    /// Contracts of the shared core that services name in their signatures.
    /// </summary>
    public interface IConnectorFactory : Daldevel.RemoteDesktopManager.Services.IService
    {
    }

    public interface IUserNotification
    {
        string Title { get; }

        string Message { get; }
    }

    public interface IScreen
    {
    }

    public interface IWindow
    {
    }

    public interface IProfilingViewer
    {
    }

    public enum ProfilerLevel
    {
        Basic,
        Detailed
    }

    public enum ClientSpec
    {
        Full,
        Redirected,
        Small
    }
}
