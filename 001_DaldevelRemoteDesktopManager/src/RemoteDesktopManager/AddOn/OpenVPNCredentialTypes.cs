/*
 * Names two OpenVPN credential kinds, Authentication and Key, as an enum whose members take the
 * implicit values zero and one.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Settings;
using System.Timers;
using System.Xml.XPath;

namespace RemoteDesktopManager.AddOn
{
    public enum OpenVPNCredentialTypes
    {
        Authentication,
        Key
    }
}
