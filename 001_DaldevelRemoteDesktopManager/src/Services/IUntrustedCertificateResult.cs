/*
 * Reports an untrusted-certificate prompt's outcome: a canceled flag and an always-trust flag,
 * both read-only.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IUntrustedCertificateResult
    {
        bool Canceled { get; }
        bool AlwaysTrust { get; }
    }
}
