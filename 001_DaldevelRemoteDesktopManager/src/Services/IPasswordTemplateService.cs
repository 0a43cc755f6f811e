/*
 * Exposes three read-only access flags: overall, local and shared.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Controllers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPasswordTemplateService : IService
    {
        bool HasAccess { get; }

        bool HasLocalAccess { get; }

        bool HasSharedAccess { get; }
    }
}
