/*
 * Converts RDP settings between enums and plain values. It maps authentication level to and from
 * uint, maps colour, keyboard hook and sound hook to int, and reads keyboard layouts as a
 * DataTable, ID or name. It also converts RDPClientSpec to ClientSpec, builds a credential target
 * for a host, and lists plugin DLLs.
 */
using System.Data;
using Core;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDPService : IService
    {
        bool IsRemoteDesktop60 { get; }

        string BuildCredentialTarget(string host);

        AuthentificationLevel GetAuthenticationLevel(uint authenticationLevel);

        uint GetAuthentificationLevelIntValue(AuthentificationLevel authentificationLevel);

        int GetColorIntValue(ScreenColor color);

        int GetKeyboardHookIntValue(KeyboardHook hook);

        DataTable GetKeyboardLayoutDataTable();

        int GetKeyboardLayoutId(string layoutID);

        string GetKeyboardLayoutName(string layoutID);

        string GetRdpPluginDlls();

        SoundHook GetSoundHook(int value);

        int GetSoundHookIntValue(SoundHook hook);

        ClientSpec ToClientProtocolSpec(RDPClientSpec clientSpec);
    }
}
