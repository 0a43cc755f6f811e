/*
 * Gives each referenced type a declaration in the namespace its users expect, spread over several
 * namespace blocks in one file. The enums hold one or a few members, so the default value of each
 * is its first listed member, numbered 0. The classes and interfaces have no members, apart from
 * ISecurityManager's one method and the IService base of the generic service interface. Nothing
 * here keeps any state.
 */
using System;

// Types that service contracts name in their signatures. Nothing in this program calls those
// members, so each type holds no more than its name.
namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Members are numbered 0 to 2 in the order shown, so Low &lt; Medium &lt; High holds in
    /// comparisons.
    /// </summary>
    public enum OfflineSecurity { Low, Medium, High }
    public class LogConnectionClosedInfo { }
    public class LogConnectionOpenedInfo { }
    public class LogCredentialsSentToPluginInfo { }
    public class LogMacroScriptToolExecutionInfo { }
    public class LogVPNClosedInfo { }
    public class LogVPNOpenedInfo { }
    public interface ISecurityManager
    {
        /// <summary>
        /// The only member with a signature in this file; it returns the vault entities declared in
        /// RepositoryEntity.
        /// </summary>
        Business.Entities.RepositoryEntity[] GetAllRepositories();
    }
    public enum SaveRoleElement { All }
}

namespace Daldevel.RemoteDesktopManager.Business
{
    public enum AutoUpdateType { Stable, Beta }
    public enum FtpApplication { Default }
    public enum WebBrowserApplication { Default }
    public enum VNCType { Embedded }
    public enum VNCSelectDisplayMode { Default }
    public enum RDPEngineMac { Default }
    public enum FreeRDPCodecLevel { Default }
    public enum FreeRDPGatewayTransport { Auto }
    public enum PingConnectionMethod { Default }
    public enum RemoteCommandMode { Default }
    public enum ScreenConnectVersion { Default }
    public enum HostValue { Host }
    public enum PasswordComplexityUsage { None }
    public enum PasswordComplexityValidation { None }
    public enum PasswordPwnedUsage { None }
    public enum CredentialInheritedMode { Default }
    /// <summary>
    /// Numbered from 0 for VeryWeak up to 4 for VeryStrong, so a greater value means a stronger
    /// rating.
    /// </summary>
    public enum PasswordQualityEstimator { VeryWeak, Weak, Medium, Strong, VeryStrong }
    public enum AuthentificationLevel { Default }
    public enum ScreenColor { Default }
    public enum KeyboardHook { Default }
    public enum SoundHook { Default }
    public enum RDPClientSpec { Default }
    public enum SecurityRoleRight { View }
    public enum SaveUserElement { All }
    public enum VPNApplication { Default }
    public enum DisplayMonitor { Default }
    public class ConnectionCopyParameters { }
    public class OptionExtension { }
    public class ConnectionWatcher { }
    public class ConnectionPlayList { }
    public class SecurityConnection { }
    public class ReportDescriptor { }
    public class HtmlExportParameters { }
    public class InheritedRoleInfo { }
    public class VpnResult { }
    public class OtpResult { }
    public class WebConnection { }
    public interface IWebConnection { }
    public interface ISecurityProvider { }
    public class TwoFactorInfo { }
    /// <summary>
    /// Both type parameters are unused here; deriving from IService is all this interface adds.
    /// </summary>
    public interface IBaseConnectionTypeService<TApplication, TDescriptor> : Services.IService { }
}

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public class RoleEntity { }
    public class UserEntity { }
}

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public partial class SecuritySubDataSource
    {
        /// <summary>
        /// Nested in a partial class, so other declarations of SecuritySubDataSource merge with
        /// this one; callers name it SecuritySubDataSource.SaveUserInfoCustomData.
        /// </summary>
        public class SaveUserInfoCustomData { }
    }
}

namespace Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors
{
    public class VPNTypeDescriptor { }
}

namespace Daldevel.RemoteDesktopManager.Business.Twilio.Model
{
    public class Message { }
}

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    public interface IRDMOClient { }
    public class RDMOSaveBackupResult { }
    public class RDMOBackupHistory { }
}

namespace Daldevel.RemoteDesktopManager.Services.Managers
{
    public class QuickConnectParameter { }
}

namespace Daldevel.RemoteDesktopManager.Controllers
{
    public class PasswordTemplateController { }
}

namespace Daldevel.Drawing
{
    /// <summary>
    /// A plain value type of three bytes with no alpha. default(Color) is black, with all three
    /// channels at 0.
    /// </summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
    }
}
