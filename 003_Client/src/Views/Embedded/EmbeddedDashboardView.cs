/*
 * Picks which dashboard page to show for the selected tree item and keeps those pages as named
 * children of a Gtk stack. RefreshDashboard classifies the Connection as none, unsupported,
 * session, group, credential or data entry, and calls SwitchToDashboard. SwitchToDashboard adds a
 * page to the stack the first time it is used and then makes it visible without animation. The
 * page left active then loads the connection's overview and control state.
 */
using System;
using Client.Helpers;
using Client.Views.Dashboard;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Views.Embedded
{
    public class EmbeddedDashboardView : Stack
    {
        /// <summary>
        /// Null until the first switch, which is why the calls on it after switching are
        /// null-conditional.
        /// </summary>
        private BaseDashboardView activeDashboard = null;
        /// <summary>
        /// All pages are built here but are only added to the stack when first shown.
        /// </summary>
        private BaseDashboardView rootView = new DashboardRootView();
        private BaseDashboardView connectionView = new DashboardConnectionView();
        private BaseDashboardView credentialView = new DashboardCredentialView();
        private BaseDashboardView dataEntryView = new DashboardDataEntryView();
        private BaseDashboardView groupView = new DashboardGroupView();
        private BaseDashboardView unsupportedView = new DashboardUnsupportedConnectionView();

        public EmbeddedDashboardView(Connection connection)
        {
            this.Connection = connection;
            RefreshDashboard();
        }

        public Connection Connection { get; set; }

        public void RefreshDashboard()
        {
            // An unsupported type returns at once, so no other page is considered and nothing is
            // reloaded.
            if (this.Connection != null && !SupportManager.IsSupported(ConnectionTypeManager.GetDescriptor(this.Connection)))
            {
                this.SwitchToDashboard(unsupportedView);
                return;
            }

            // These checks are not exclusive branches: every match calls SwitchToDashboard, so
            // when more than one matches, the last one in this order wins. If none matches, the
            // previous page stays visible and is reloaded with the new connection.
            if (IsRootSelected(Connection))
            {
                SwitchToDashboard(rootView);
            }
            if (IsConnectionSelected(Connection))
            {
                SwitchToDashboard(connectionView);
            }
            if (IsGroupSelected(Connection))
            {
                SwitchToDashboard(groupView);
            }
            if (IsCredentialSelected(Connection))
            {
                SwitchToDashboard(credentialView);
            }
            if (IsDataEntrySelected(Connection))
            {
                SwitchToDashboard(dataEntryView);
            }

            activeDashboard?.LoadConnectionOverview(Connection);
            activeDashboard?.SetControlState(Connection);
        }

        private bool IsConnectionSelected(Connection connection)
        {
            // VPN entries count as sessions but are kept off the connection page; unless another
            // check matches, they keep whatever page was active.
            return ConnectionDefinitionManager.IsSessionType(connection) && !IsVPNSelected(connection);
        }

        private bool IsCredentialSelected(Connection connection)
        {
            return ConnectionDefinitionManager.IsCredentialType(connection);
        }

        private bool IsDataEntrySelected(Connection connection)
        {
            return ConnectionDefinitionManager.IsDataEntryType(connection);
        }

        private bool IsGroupSelected(Connection connection)
        {
            return ConnectionDefinitionManager.IsGroupType(connection);
        }

        private bool IsRootSelected(Connection connection)
        {
            // Reads the Connection property, not the argument; the only caller passes that
            // property, so the two agree.
            return this.Connection == null;
        }

        private bool IsVPNSelected(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }
            return connection.ConnectionType == Daldevel.RemoteDesktopManager.ConnectionType.VPN;
        }

        private void SwitchToDashboard(BaseDashboardView dashboard)
        {  
            // Switching to the page already shown does nothing, so a refresh on the same page
            // skips the lookup and the stack change.
            if (activeDashboard == dashboard)
            {
                return;
            }

            String viewName = String.Empty;
            // An empty name after this loop means the page is not yet a child of the stack. The
            // cast assumes every child is a dashboard, which holds while children are only added
            // below.
            foreach (var item in Children)
            {
                if ((BaseDashboardView)item == dashboard)
                {
                    viewName = dashboard.DashboardName;
                }
            }

            if (viewName == String.Empty)
            {
                viewName = dashboard.DashboardName;
                // The page's DashboardName becomes its stack name, so each page needs a distinct
                // name for SetVisibleChildFull to find the right one.
                AddNamed(dashboard, viewName);
            }

            this.activeDashboard = dashboard;
            this.SetVisibleChildFull(viewName, StackTransitionType.None);
        }
    }
}
