/*
 * VPN service contract built on the generic connection-type service with VPNApplication and
 * VPNTypeDescriptor: it opens and closes a connection's VPN, lists opened connections and VPN
 * group names, and checks whether a descriptor is excluded or a connection is linkable.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.VPNTypeDescriptors;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IVPNService : IBaseConnectionTypeService<VPNApplication, VPNTypeDescriptor>
    {
        bool CloseVPN(Connection connection, bool forceClose = false);

        string[] GetAllVPNGroupName(Connection[] connections);

        OpenedConnection[] GetOpenedConnections();

        bool IsExcludedType(VPNTypeDescriptor vpnTypeDescriptor);

        bool IsLinkableVPN(Connection connection);

        VpnResult OpenVPN(Connection connection, OpenConnectionParameter parameter = null);

        void ShowWaitVPN(int waitTime);
    }
}
