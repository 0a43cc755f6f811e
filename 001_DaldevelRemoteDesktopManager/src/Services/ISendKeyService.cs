using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the send key service: types keys into an entry's open session.
    /// </summary>
    public interface ISendKeyService : IService
    {
        /// <summary>
        /// Types keys into the session of the entry after initialDelay milliseconds, waiting
        /// interval milliseconds between a run of text and a named key such as {ENTER}. The
        /// entry's variables are replaced; $PASSWORD$ only when allowPasswordVariable is set.
        /// </summary>
        void Send(string keys, int initialDelay, int interval, Connection connection, bool allowPasswordVariable);
    }
}
