/*
 * Gathers the main window's user actions into one static class: permission checks for copying or
 * viewing credentials, check-in of entries, adding, editing, cloning, renaming, removing and
 * exporting entries, switching data sources, refreshing and quitting. Most actions follow one
 * pattern. They check the entry and the user's rights, run a Gtk dialog and destroy it, then save
 * through ConnectionManager or ConnectionService against the current data source and redraw the
 * main view. Shared state lives in other managers: the current data source, options, opened
 * connections and check-out states. The only state held here is IsClosing, which blocks a second
 * quit request while one is running. Folders are addressed by backslash-separated group paths, and
 * several helpers choose between the private and the shared connection tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using Core;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Client;
using Client.Interfaces;
using Client.Windows;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Gtk;
using Gdk;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ActionManager
    {
        /// <summary>
        /// Set only by QuitApplication for the length of its call and cleared in its finally block.
        /// A second quit request made while the first is still showing its dialogs therefore
        /// returns false at once.
        /// </summary>
        public static bool IsClosing { get; private set; }

        /// <summary>
        /// Decides whether the copy-password action is offered. The checks run in order and the
        /// first failing one returns false: no entry, an entry from an external repository, the
        /// fixed credential ID below, a credential type whose descriptor refuses copying, or no
        /// execute right. Data entries are then judged by their password fields. Every other entry
        /// passes if it allows the clipboard or the user may view its password.
        /// </summary>
        public static bool CanCopyPassword(Connection currentConnection)
        {
            // The comparison with this fixed credential ID excludes entries linked to that one
            // credential reference; CanCopyUserName applies the same test.
            if (currentConnection == null ||
                currentConnection.IsExternalRepository ||
                currentConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
            {
                return false;
            }
            CredentialResolverConnectionTypeDescriptor descriptor = CredentialTypeManager.Find(currentConnection);
            // A null descriptor means no credential resolver type was found and this check is
            // skipped. Only a descriptor that is found and says it cannot copy blocks the action.
            if(descriptor != null && !descriptor.SupportCopyCredentials)
            {
                return false;
            }

            if (!SecurityRoleManager.CanExecute(currentConnection))
            {
                return false;
            }
            // For data entries, clipboard permission plays no part; only the view right and the
            // stored fields count.
            if (currentConnection.ConnectionType == ConnectionType.DataEntry)
            {
                var currentDataEntry = currentConnection.DataEntry;

                // The data entry types are tested in this order and the first match decides:
                // Website, then UserPassword, then InternetServer, then Wifi. An entry for which
                // HasType reports several types is judged only by the first one that matches. An
                // entry matching none of them returns false.
                if (currentDataEntry.HasType(DataEntryConnectionType.Website))
                {
                    // A website password counts as present if it is stored directly or comes
                    // through a linked credential or personal entry ID. A password flagged for
                    // administrators also requires the user to be one.
                    return SecurityManager.CanViewPassword(currentConnection) &&
                           (!String.IsNullOrEmpty(currentDataEntry.WebPassword) ||
                            !String.IsNullOrEmpty(currentDataEntry.CredentialConnectionID) ||
                            !String.IsNullOrEmpty(currentDataEntry.PersonalConnectionID)) &&
                           (!currentDataEntry.WebPasswordForAdministrator || SecurityManager.IsAdministrator);
                }
                if (currentDataEntry.HasType(DataEntryConnectionType.UserPassword))
                {
                    return SecurityManager.CanViewPassword(currentConnection) && !String.IsNullOrEmpty(currentDataEntry.Password) &&
                           (!currentDataEntry.PasswordForAdministrator || SecurityManager.IsAdministrator);

                }
                // Any one of the three mail passwords is enough. There is no administrator flag to
                // test for this type.
                if (currentDataEntry.HasType(DataEntryConnectionType.InternetServer))
                {
                    return SecurityManager.CanViewPassword(currentConnection) &&
                           (!String.IsNullOrEmpty(currentDataEntry.EmailPOP3Password) ||
                            !String.IsNullOrEmpty(currentDataEntry.EmailIMAPPassword) ||
                            !String.IsNullOrEmpty(currentDataEntry.EmailSMTPPassword));

                }
                if (currentDataEntry.HasType(DataEntryConnectionType.Wifi))
                {
                    return SecurityManager.CanViewPassword(currentConnection) &&
                           (!String.IsNullOrEmpty(currentDataEntry.WifiWirelessNetworkPassword) ||
                            !String.IsNullOrEmpty(currentDataEntry.WifiBaseStationPassword));
                }
                return false;
            }

            // For entries that are not data entries, the clipboard permission alone is enough,
            // even when the user may not view the password.
            return currentConnection.AllowClipboard || SecurityManager.CanViewPassword(currentConnection);
        }
        
        /// <summary>
        /// Decides whether the copy-username action is offered. It uses the same opening checks as
        /// CanCopyPassword, adds a test for an unsupported connection type and has no execute-right
        /// check. It looks the descriptor up through CredentialTypeService.
        /// </summary>
        public static bool CanCopyUserName(Connection currentConnection)
        {
            if (currentConnection == null ||
                currentConnection.IsExternalRepository ||
                currentConnection.CredentialConnectionID == "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE")
            {
                return false;
            }

            if(!ConnectionTypeService.IsSupported(currentConnection))
            {
                return false;
            }

            CredentialResolverConnectionTypeDescriptor descriptor = CredentialTypeService.Find(currentConnection);
            if (descriptor != null && !descriptor.SupportCopyCredentials)
            {
                return false;
            }
            // Each data entry type needs only a non-empty user name field of its own: WebUserName,
            // UserName or Email. Wifi and any other data entry type return false.
            if (currentConnection.ConnectionType == ConnectionType.DataEntry)
            {
                var currentDataEntry = currentConnection.DataEntry;

                if (currentDataEntry.HasType(DataEntryConnectionType.Website))
                {
                    return !String.IsNullOrEmpty(currentDataEntry.WebUserName); 
                }
                if (currentDataEntry.HasType(DataEntryConnectionType.UserPassword))
                {
                    return !String.IsNullOrEmpty(currentDataEntry.UserName);
                }
                if (currentDataEntry.HasType(DataEntryConnectionType.InternetServer))
                {
                    return !String.IsNullOrEmpty(currentDataEntry.Email);
                }
                return false;
            }
            // The first clause is true for every type except Group, JumpServerSshShellCredential
            // and ExternalCredential, so all other types pass whatever the user's rights. Only
            // those three types fall through to the clipboard, edit or view-password test.
            // Example: a plain remote session returns true even for a user without edit rights.
            return (currentConnection.ConnectionType != ConnectionType.Group &&
                    currentConnection.ConnectionType != ConnectionType.JumpServerSshShellCredential &&
                    currentConnection.ConnectionType != ConnectionType.ExternalCredential) ||
                   (currentConnection.AllowClipboard ||
                    SecurityManager.CanEdit(currentConnection).Result ||
                    SecurityManager.CanViewPassword(currentConnection));
        }

        /// <summary>
        /// Decides whether the stored password may be shown. Unlike CanCopyPassword, it does not
        /// test the fixed credential ID or the execute right. For data entries it first requires
        /// SecurityRoleManager.CanViewPassword and writes a debug log line when that check refuses.
        /// </summary>
        public static bool CanViewPassword(Connection currentConnection)
        {
            if (currentConnection == null ||
                currentConnection.IsExternalRepository)
            {
                return false;
            }
            CredentialResolverConnectionTypeDescriptor descriptor = CredentialTypeManager.Find(currentConnection);
            if (descriptor != null && !descriptor.SupportCopyCredentials)
            {
                return false;
            }
            if (currentConnection.ConnectionType == ConnectionType.DataEntry)
            {
                var currentDataEntry = currentConnection.DataEntry;
                if (!SecurityRoleManager.CanViewPassword(currentConnection))
                {
                    LogManager.LogDebug($"SecurityRoleManager.CanViewPassword returned false", DebugLevel.AllUsage);
                    return false; 
                }

                if (currentDataEntry.HasType(DataEntryConnectionType.Website))
                {
                    // The user's SecurityManager view right alone is enough here. Without it, a
                    // stored website password still passes when it is not reserved for
                    // administrators or the user is one. Linked credential and personal IDs are
                    // not considered, unlike in CanCopyPassword.
                    return SecurityManager.CanViewPassword(currentConnection) || 
                        (!String.IsNullOrEmpty(currentDataEntry.WebPassword) &&
                        (!currentDataEntry.WebPasswordForAdministrator || SecurityManager.IsAdministrator));
                }
                if (currentDataEntry.HasType(DataEntryConnectionType.UserPassword))
                {
                    return SecurityManager.CanViewPassword(currentConnection) || 
                        (!String.IsNullOrEmpty(currentDataEntry.Password) &&
                        (!currentDataEntry.PasswordForAdministrator || SecurityManager.IsAdministrator));
                }
                // Mail and Wifi entries pass on the mere presence of one of their passwords,
                // without the SecurityManager view check that the two cases above use.
                if (currentDataEntry.HasType(DataEntryConnectionType.InternetServer))
                {
                    return !String.IsNullOrEmpty(currentDataEntry.EmailPOP3Password) ||
                           !String.IsNullOrEmpty(currentDataEntry.EmailIMAPPassword) ||
                           !String.IsNullOrEmpty(currentDataEntry.EmailSMTPPassword);
                }
                if (currentDataEntry.HasType(DataEntryConnectionType.Wifi))
                {
                    return !String.IsNullOrEmpty(currentDataEntry.WifiWirelessNetworkPassword) ||
                           !String.IsNullOrEmpty(currentDataEntry.WifiBaseStationPassword);
                }
                return false;
            }

            // For entries that are not data entries, only the SecurityManager view right counts;
            // AllowClipboard does not help here.
            return SecurityManager.CanViewPassword(currentConnection);
        }

        /// <summary>
        /// Check for available updates
        /// </summary>
        public static void CheckForUpdate(bool redirect)
        {
            // With redirect set, the download page is opened through TrackingManager and any
            // failure is swallowed. Otherwise the asynchronous update check is started and not
            // awaited here.
            if (redirect)
            {
                try
                {
                    TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteDownload, TrackingManager.CampaignCheckUpdate);
                }
                catch
                {
                }
            }
            else
            {
                UpdateService.CheckForUpdateAsync(false, false);
            }
        }

        /// <summary>
        /// Releases the check-out of an entry on the current data source and logs it. When given a
        /// child, it releases the parent instead. Nothing happens when the entry is null or the
        /// data source does not support entry states. The check-in requires the check-out to belong
        /// to the current user, or the user to be an administrator.
        /// </summary>
        public static void CheckIn(Connection connection, bool isAutomaticCheckIn)
        {
            if (connection == null)
            {
                return;
            }
            if (!ConnectionStateManager.IsSupported)
            {
                return;
            }

            bool allOpenedConnectionMatch = true;

            //Check in the parent only, if the parent is an automatic check out, the child will follow.
            if (connection.IsChild)
            {
                connection = connection.Parent;
            }

            // An automatic check-in, such as one from CheckInAutomaticallyOnClose, is skipped
            // while the entry itself or any of its sub-connections is still open. Closing one of
            // several sessions therefore keeps the check-out. A manual check-in ignores open
            // sessions.
            if (isAutomaticCheckIn)
            {
                allOpenedConnectionMatch = !OpenedConnectionManager.HasOpenedSubConnection(connection) &&
                                           !OpenedConnectionManager.IsOpened(connection);
            }
            // condition, check if the connection is check in or is a global admin.
            if ((ConnectionStateManager.IsCheckOutFromCurrentUser(connection) || SecurityManager.IsAdministrator) && allOpenedConnectionMatch)
            {
                DataSourceService.DataSource.State.CheckIn(connection.ID);
                LogManager.LogConnectionCheckedIn(connection);
            }
        }

        /// <summary>
        /// Check if an opened session has use the connection check out feature automatically on close,
        /// if that feature is activated a check in that will be execute on that entry.
        /// </summary>
        /// <param name="connection">The closing connection.</param>
        public static void CheckInAutomaticallyOnClose(Connection connection)
        {
            if (connection == null)
            {
                return;
            }
            // State records are kept for the parent entry, so a closing sub-connection is looked
            // up under its parent's ID.
            var connectionToCheckForCheckIn = connection;
            if (connectionToCheckForCheckIn.IsChild)
            {
                connectionToCheckForCheckIn = connectionToCheckForCheckIn.Parent;
            }

            //Is a Session with the check out feature
            if (ConnectionStateManager.ConnectionStateInformations != null)
            {
                // Matches the entry's state records in the Used state.
                if (ConnectionStateManager.ConnectionStateInformations.Where(c => c.ConnectionID == connectionToCheckForCheckIn.ID).Where(d => d.State == ConnectionStateType.Used).ToArray().Length != 0)
                {
                    // The automatic check-out test and CheckIn both receive the original
                    // connection; CheckIn then moves to the parent itself.
                    if (ConnectionStateManager.IsAutomaticCheckOut(connection))
                    {
                        if (DataSourceService.DataSource.ID == connection.DataSourceID) //Repeat the DSID verification here, so that the user will not be asked to "save" a checked in temporary connexion.
                        {
                            CheckIn(connection, true);
                        }

                    }
                }
            }
            //Is a Credential with the check out feature by Credential only. Need to be check out on the parent connection.
            Connection inheritedCredentialConnection = CredentialTypeService.GetInheritedCredentialConnection(connection);
            // This second part runs whether or not the first part checked anything in. It handles
            // entries whose credentials come from another entry that was itself checked out
            // automatically.
            if (inheritedCredentialConnection != null)

            {
                if (ConnectionStateManager.IsAutomaticCheckOut(inheritedCredentialConnection))
                {
                    if (DataSourceService.DataSource.ID == inheritedCredentialConnection.DataSourceID)
                    {
                        var allInheritedSessionMatch = true;
                        // The inherited credential entry is checked in only when no other open
                        // session resolves to the same credential entry. The closing session is
                        // excluded by its ID, so it does not block itself. Open sessions whose
                        // entry can no longer be found are ignored.
                        foreach (OpenedConnection openedConnection in OpenedConnectionManager.OpenedConnections)
                        {
                            Connection currentOpenedConnection = ConnectionManager.FindConnection(openedConnection.ConnectionID, null);
                            if (currentOpenedConnection != null)
                            {
                                Connection currentOpenedInheritedCredentialConnection =
                                    CredentialTypeService.GetInheritedCredentialConnection(currentOpenedConnection);
                                if (currentOpenedInheritedCredentialConnection != null &&
                                    currentOpenedInheritedCredentialConnection == inheritedCredentialConnection &&
                                    openedConnection.ConnectionID != connection.ID
                                    ) //Check if there's an opened session with the same Inherited Credential.
                                {
                                    allInheritedSessionMatch = false;
                                }
                            }
                        }
                        if (allInheritedSessionMatch)
                        {
                            if (ConnectionStateManager.IsCheckOutFromCurrentUser(inheritedCredentialConnection) // The check out have to be from the current user.
                                || SecurityManager.IsAdministrator) // Or you should be the administrator to perform the check in.
                            {
                                // CheckIn is called as automatic, so it tests the rights again and
                                // also skips when the credential entry itself or its
                                // sub-connections are open.
                                CheckIn(inheritedCredentialConnection, true);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Opens the account creation page through TrackingManager, with no tracking campaign
        /// passed.
        /// </summary>
        public static void CreateRDMOAccount()
        {
            TrackingManager.OpenUrl("https://vendor.example/cloud/account/create");
        }

        /// <summary>
        /// Returns true when ForceClose went through and false when quitting was refused or is
        /// already in progress. With ConfirmExit off, the plain quit question is skipped. It is
        /// also skipped when opened-session checking is on and sessions are open, because
        /// ForceClose then shows its own yes/no/cancel warning.
        /// </summary>
        public static bool QuitApplication()
        {
            if (ActionManager.IsClosing)
            {
                return false;
            }
            ActionManager.IsClosing = true;
            try
            {
                if (!OptionManager.Options.ConfirmExit)
                {
                    return ActionManager.ForceClose(true, true);
                }
                if (OptionManager.Options.CheckOpenedConnectionOnClose && OpenedConnectionManager.HasOpenedConnectionOnClose())
                {
                    return ActionManager.ForceClose(true, true);
                }
                if (UIManager.ShowYesNoQuestionMessage(String.Format(MsgResources.DoYouWantToQuit, ApplicationManager.ApplicationName)) == System.Windows.Forms.DialogResult.No)
                {
                    return false;
                }

                return ActionManager.ForceClose(true, true);
            }
            finally
            {
                // Cleared on every exit path, so a refused or failed quit lets the user try again.
                ActionManager.IsClosing = false;
            }
        }

        /// <summary>
        /// Duplicates a top-level entry and opens the settings dialog on the copy as a new entry;
        /// the copy is stored only if the dialog is accepted. Entries that the user cannot edit
        /// show access denied. Sub-connections cannot be cloned on their own and return silently.
        /// </summary>
        public static void Clone(Connection connection)
        {
            if (connection == null)
            {
                return;
            }
            if (!ConnectionTypeService.IsSupported(connection))
            {
                return;
            }
            CanSaveResult canSaveResult = SecurityManager.CanEdit(connection);
            if (!canSaveResult.Result)
            {
                UIManager.ShowAccessDenied(canSaveResult);
                return;
            }
            if (connection.IsChild)
            {
                return;
            }
            bool cloneSubEntries = false;
            // The question about duplicating children is asked only when children exist; otherwise
            // the copy is made without sub-connections.
            if (connection.Children.Length > 0)
            {
                cloneSubEntries = UIManager.ShowConfirmationMessage(MsgResources.DoYouWantToDuplicateTheSubConnections, true, System.Windows.Forms.MessageBoxIcon.Asterisk);
            }
            Connection clone = ConnectionManager.CloneConnection(connection, cloneSubEntries);
            // A cloned folder's Group ends with its own name, so the last segment is dropped to
            // place the copy beside the original. Example: "A\B\C" becomes "A\B", and a single "C"
            // becomes empty. The copy's settings open as those of a new entry, whose Group is the
            // folder that holds it.
            if(clone.ConnectionType == ConnectionType.Group)
            {
                if(!String.IsNullOrEmpty(clone.Group))
                {
                    List<string> groupParts = clone.Group.Split('\\').ToList();
                    groupParts.RemoveAt(groupParts.Count - 1);
                    clone.Group = groupParts.Count == 0 ? string.Empty : groupParts.Aggregate((string current, string next) => current + '\\' + next);
                }
            }
            // FormatDuplicateConnectionLabel gives the copy a new name, which the settings dialog
            // can still change before saving.
            clone.Name = ConnectionManager.FormatDuplicateConnectionLabel(clone.Name);
            ConnectionSettingsWindow window = new ConnectionSettingsWindow(clone, ConnectionTypeManager.GetDescriptor(clone), true);
            try
            {
                if (window.Run() != (int)ResponseType.Accept)
                {
                    return;
                }

                // Added to ConnectionManager.DataSource. When offline, the change is then merged
                // into the offline store before the views reload and the new copy is selected.
                ConnectionService.AddConnection(ConnectionManager.DataSource, clone);
                if (OfflineService.IsOffline)
                {
                    OfflineService.MergeOfflineChanges();
                }
                UIManager.FrmMain.RefreshView(false);
                UIService.FrmMain.LoadAllConnectionView(true);
                UIManager.FrmMain.SelectConnection(clone);
            }
            finally
            {
                // Destroyed in finally, so the dialog is released on cancel and on any exception
                // thrown while saving.
                window.Destroy();
            }
        }

        /// <summary>
        /// Closes the entry's session through ConnectionManager and then refreshes the dashboard
        /// view.
        /// </summary>
        public static void CloseConnection(Connection connection)
        {
            ConnectionManager.CloseConnection(connection);
            EmbeddedViewManager.RefreshDashboard();
        }

        /// <summary>
        /// Closes the entry shown in the container's embedded view.
        /// </summary>
        public static void CloseConnection(IFormConnectionContainer form)
        {
            CloseConnection(form.EmbeddedView.Connection);
        }

        /// <summary>
        /// Opens the settings dialog on a deep clone of the stored entry. It saves only when the
        /// dialog is accepted and the entry's serialized form or security group changed. Returns
        /// true after an accepted dialog and false on any refusal or cancel. From LockEdit onward
        /// the entry is edit-locked on the data source, and both the cancel return and the accept
        /// path release that lock.
        /// </summary>
        public static bool EditConnection(Connection conn)
        {
            if (conn == null)
            {
                return false;
            }
            // isConn holds whether conn is a folder. Folders are found by their path (GroupMain),
            // other entries by ID.
            bool isConn = ConnectionDefinitionManager.IsGroupType(conn, false);
            if (!SecurityManager.EnableEdit(conn))
            {
                return false;
            }
            CanSaveResult saveResult = SecurityManager.CanEdit(conn);
            if (!saveResult.Result)
            {
                UIManager.ShowAccessDenied(saveResult);
                return false;
            }
            Connection tmpConn = conn;
            string groupMain = string.Empty;
            if (isConn)
            {
                groupMain = conn.GroupMain;
            }

            bool hasRefreshed = false;
            // Private entries are never refreshed from the data source here. The refreshed copy
            // replaces tmpConn, and hasRefreshed makes a cancelled edit still redraw the tree.
            if (OptionManager.Options.RefreshBeforeEdit && !conn.IsPrivate)
            {
                RefreshConnectionResult res = ConnectionManager.RefreshConnections(conn);
                tmpConn = res.Connection;
                if (res.HasRefreshed)
                {
                    hasRefreshed = true;
                }
            }
            Connection childTmp = null;
            Connection tmpCheck = null;
            if (isConn)
            {
                if (UIManager.FrmMain.CurrentGroupConnection != null)
                {
                    //We want to edit the current selected Folder.
                    tmpCheck = UIManager.FrmMain.CurrentGroupConnection;
                }
                else
                {
                    //But if no Folder are selected, we will try to find the current Folder by his fullname.
                    tmpCheck = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.FindConnectionGroup(groupMain, false) : ConnectionManager.FindConnectionGroup(groupMain, false);
                }
            }
            else
            {
                if (tmpConn != null)
                {
                    // A sub-connection is edited through its parent. The parent is looked up and
                    // cloned, and the child is found again inside the clone by ID.
                    if (tmpConn.Parent != null)
                    {
                        childTmp = tmpConn;
                        tmpConn = tmpConn.Parent;
                    }

                    tmpCheck = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.FindConnection(tmpConn.ID, tmpConn.GroupMain) : ConnectionManager.FindConnection(tmpConn.ID, tmpConn.GroupMain);
                }
                // If the entry is no longer in the tree, for example after the refresh above, the
                // view is redrawn and the edit is abandoned.
                if (tmpCheck == null)
                {
                    UIManager.FrmMain.RefreshView(false);
                    return false;
                }
            }
            if (tmpCheck == null)
            {
                return false;
            }
            // Force inform server that this connection has been edited, band action locked in trigger
            if (ConnectionStateManager.IsSupported)
            {
                // An edit lock already held by this user is cleared first. A lock that
                // ClearCurrentUserLockEdit did not clear refuses the edit, and the warning names
                // the user who created that lock.
                ConnectionStateInformationDetail lockedEditInformation = DataSourceManager.DataSource.State.GetLockEdit(tmpCheck.ID.ToString());
                bool hasBeenUnlocked = ConnectionStateManager.ClearCurrentUserLockEdit(lockedEditInformation);
                ConnectionStateManager.RefreshConnectionStates();
                if (lockedEditInformation != null && !hasBeenUnlocked)
                {
                    UIManager.ShowWarningMessage(String.Format(MsgResources.TheSessionXIsCurrentlyBeingEditedByY,
                       VariableManager.ReplaceVariables(tmpCheck.Name, tmpCheck), lockedEditInformation.CreationLoggedUserName));
                    return false;
                }
            }

            // The serialized snapshot, group path and security group are taken before cloning, so
            // they describe the entry as stored. The snapshot later serves for change detection
            // and, once deserialized, as the original entry passed to SaveConnection.
            string xmlComparer = SerializationManager.SaveObjectToString(tmpCheck);
            string gp = tmpCheck.Group;
            Guid sg = tmpCheck.SecurityGroup;

            //Clone avoid to be up to date with the server if an error happen while the user edit the session
            tmpCheck = tmpCheck.Clone(true, true);

            // The lock is taken on the clone, and both the cancel and the accept paths release it
            // by the clone's ID.
            ConnectionStateManager.LockEdit(tmpCheck);
            LogManager.LogConnectionPropertiesViewed(tmpCheck);

            Connection currentConnection;
            if (childTmp == null)
            {
                currentConnection = tmpCheck;
            }
            else
            {
                currentConnection = tmpCheck.Children.FirstOrDefault(c => c.ID == childTmp.ID);
            }


            ConnectionSettingsWindow window = new ConnectionSettingsWindow(currentConnection, ConnectionTypeManager.GetDescriptor(currentConnection), false);
            // The dialog edits currentConnection in place. For a child, that object sits inside
            // tmpCheck, so the parent's serialized form below includes the child's changes.
            Gtk.ResponseType ret = (Gtk.ResponseType)window.Run();
            window.Destroy();
            if (ret != ResponseType.Accept)
            {
                DataSourceManager.DataSource.State.ReleaseLockEdit(tmpCheck.ID);
                if (hasRefreshed)
                {
                    UIManager.FrmMain.RefreshView(false);
                }
                return false;
            }

            String xmlResult = SerializationManager.SaveObjectToString(tmpCheck);
            // The security group is compared on its own as well, so a change to it alone also
            // triggers a save.
            if (xmlComparer != xmlResult || sg != tmpCheck.SecurityGroup)
            {
                Connection copyConnection = SerializationManager.LoadObjectFromString<Connection>(xmlComparer);

                ConnectionManager.SaveConnection(ConnectionManager.DataSource, tmpCheck, copyConnection);
            }

            bool hasRename = false;
            // When a folder's path changes, RenameGroup pushes the new path to the entries under
            // it, passing the folder's own ID as the one to skip. This step is left out on an RDMS
            // data source whose server reports SupportsChildGroupRename.
            if (tmpCheck.ConnectionType == ConnectionType.Group && gp != tmpCheck.Group)
            {
                RDMSConnectionDataSource dataSourceWrite = ConnectionManager.DataSource as RDMSConnectionDataSource;
                if (dataSourceWrite == null || !dataSourceWrite.ServerInfo.SupportsChildGroupRename)
                {
                    RenameGroup(gp, tmpCheck.Group, tmpCheck.ID);
                    hasRename = true;
                }
            }

            // unlock the current connection from the edit session.
            DataSourceManager.DataSource.State.ReleaseLockEdit(tmpCheck.ID);

            UIManager.FrmMain.RefreshView(false);
            if (hasRename)
            {
                // After a rename the tree is rebuilt with the new paths, so the edited entry is
                // selected again.
                UIManager.FrmMain.SelectConnection(tmpCheck);
            }

            return true;
        }

        /// <summary>
        /// Shows the settings dialog for a caller-supplied entry. Accept maps to OK and every other
        /// answer, including closing the window, maps to Cancel. Nothing is saved here.
        /// </summary>
        public static System.Windows.Forms.DialogResult EditConnection(ConnectionEditorParameters parameters)
        {
            var window = new ConnectionSettingsWindow(parameters.Connection, ConnectionTypeManager.GetDescriptor(parameters.Connection), parameters.IsNew);

            try
            {
                return window.Run() == (int)ResponseType.Accept ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;
            }
            finally
            {
                window.Destroy();
            }
        }

        /// <summary>
        /// Replaces the whole configured data source list with clones of the sources edited in the
        /// dialog, after disposing every old instance. Nothing changes on cancel.
        /// </summary>
        public static void EditDataSource()
        {
            using (DataSourceOptionsWindow window = new DataSourceOptionsWindow())
            {
                try
                {
                    if (window.Run() != (int)ResponseType.Accept)
                    {
                        return;
                    }
                    foreach (BaseConnectionDataSource dataSource in OptionManager.Options.DataSourceList)
                    {
                        dataSource?.Dispose();
                    }
                    // The list is emptied only after every old source has been disposed. Clones of
                    // the dialog's sources are then added in the dialog's order.
                    OptionManager.Options.DataSourceListClear();

                    BaseConnectionDataSource newCurrentDS = null;
                    foreach (BaseConnectionDataSource dataSource in window.DataSources)
                    {
                        // A source whose offline cache is flagged dirty has that cache cleared.
                        // The flag is reset only when clearing succeeds, and this happens before
                        // the source is cloned.
                        if (dataSource.IsOfflineCacheDirty && OfflineManager.ClearCache(dataSource))
                        {
                            dataSource.IsOfflineCacheDirty = false;
                        }

                        BaseConnectionDataSource ds = dataSource.Clone();
                        OptionManager.Options.DataSourceList.Add(ds);
                        // The dialog's current source is matched by ID among the new clones. If
                        // none matches, newCurrentDS stays null and ConnectionManager keeps its
                        // data source.
                        if (window.CurrentDataSource != null && ds.ID == window.CurrentDataSource.ID)
                        {
                            newCurrentDS = ds;
                        }
                    }
                    OptionManager.SaveOptions(false);
                    // The data source change event is suppressed only while the list is rebuilt,
                    // and only when the current source changes. The current source is then replaced
                    // by its clone explicitly afterwards, since the old instance was disposed.
                    bool forceReloadConnectionDS = newCurrentDS != null && ConnectionManager.DataSource.ID != newCurrentDS.ID;
                    DataSourceService.DisableDataSourceChanged = forceReloadConnectionDS;
                    try
                    {
                        UIManager.FrmMain.RefreshDataSources();
                    }
                    finally
                    {
                        DataSourceManager.DisableDataSourceChanged = false;
                    }
                    if (newCurrentDS != null)
                    {
                        // The tree state is saved before switching, while the view still shows the
                        // outgoing source.
                        UIManager.FrmMain.SaveTreeState();
                        ConnectionManager.DataSource = newCurrentDS;
                    }
                }
                finally
                {
                    window.Destroy();
                }
            }
        }

        /// <summary>
        /// Any exception while opening is logged through HandleException and null is returned, so
        /// callers receive null on failure.
        /// </summary>
        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode openConnectionMode = OpenConnectionMode.Auto)
        {
            try
            {
                ConnectionResult res = ConnectionManager.OpenConnection(connection, openConnectionMode);
                EmbeddedViewManager.RefreshDashboard();
                return res;
            }
            catch (Exception ex)
            {
                LogManager.HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// Unlike the two-argument overload, exceptions reach the caller. The mode is wrapped in an
        /// OpenConnectionParameter, and the undocked window is handed to ConnectionManager.
        /// </summary>
        public static ConnectionResult OpenConnection(Connection connection, OpenConnectionMode openConnectionMode, IForm undockedWindow)
        {
            var openConnectionParameter = new OpenConnectionParameter(openConnectionMode);

            ConnectionResult res = ConnectionManager.OpenConnection(connection, openConnectionParameter, undockedWindow);
            EmbeddedViewManager.RefreshDashboard();
            return res;
        }

        /// <summary>
        /// The suggested file name is the expanded entry name with invalid characters replaced,
        /// plus the default extension, or .xml in XML mode. The export callback writes the main
        /// window's current selection with its groups, not only the given entry. The dialog's
        /// master key is passed on as a SecureString.
        /// </summary>
        public static void ExportConnection(Connection connection, bool isXml = false)
        {
            string name = FileManager.ReplaceInvalidChars(connection.NameExpanded) + ApplicationManager.Descriptor.DefaultExtension;
            if (isXml)
                name = System.IO.Path.ChangeExtension(name, ".xml");

            UIService.ShowSelectExportMode(isXml, name, (result) =>
            {
                if (result.Canceled)
                    return;

                ImportExportService.ExportToRDMFile(result.FileName, UIManager.FrmMain.CurrentConnectionsWithGroups, result.IncludeCredentials, true, true, result.MasterKey.ToSecureString());
            });
        }

        public static void ExportAllConnections(bool isXml = false)
        {
            // Exports the top-level entries of the current tree, private or shared. An empty tree
            // returns before any dialog is shown.
            Connection[] connectionsNoChild = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.Connections : ConnectionManager.Connections;
            if (connectionsNoChild.Length == 0)
                return;

            UIService.ShowSelectExportMode(isXml, String.Empty, result =>
            {
                if (result.Canceled)
                    return;

                // Password variables are turned off on the live entries for the export, and this
                // change is not reverted.
                connectionsNoChild.ForEach(c => c.AllowPasswordVariable = false);
                ImportExportService.ExportToRDMFile(result.FileName, connectionsNoChild, result.IncludeCredentials, true, false, result.MasterKey.ToSecureString());
            });
        }

        /// <summary>
        /// Reloads entries from the current data source. A full reload (doRefresh) happens for an
        /// asynchronous mode or when the connection manager is neither ready nor offline.
        /// resetCache and resetUserInfo each force part of that work on their own. Offline users
        /// are asked before their cache is cleared, and again if unsaved offline changes would be
        /// lost; answering No to either stops the refresh.
        /// </summary>
        public static void RefreshConnections(bool resetCache = false, bool resetUserInfo = false, bool goonline = true, bool changingRepository = false, RefreshConnectionsMode mode = RefreshConnectionsMode.Normal)
        {
            // Returns silently while there is no main window or no current data source.
            if (UIManager.FrmMain == null)
            {
                return;
            }

            if (DataSourceManager.DataSource == null)
            {
                return;
            }
            // Reset before loading, so a cancel from an earlier load does not carry over.
            DataSourceManager.DataSource.UserCancelled = false;

            bool doRefresh = mode.HasFlag(RefreshConnectionsMode.Async) || !ConnectionManager.IsReadyOrOffline;
            if (OfflineManager.IsOffline && (doRefresh || resetCache))
            {
                if (!UIManager.ShowConfirmationMessage(MsgResources.YoureAboutToClearYourOfflineCacheAreYouSureYouWantToContinue, false, System.Windows.Forms.MessageBoxIcon.Asterisk))
                {
                    return;
                }
            }

            // Captured before GoOnline can change it; a source that was offline has its data
            // source list redrawn below.
            var isPreviouslyOffline = DataSourceManager.DataSource.IsOffline;
            if (doRefresh && OfflineManager.IsOffline && OfflineManager.HasOfflineChanges)
            {
                if (!UIManager.ShowConfirmationMessage(MsgResources.YouWillLoseAllYourOfflineModificationsDoYouWantToContinue, false, System.Windows.Forms.MessageBoxIcon.Asterisk))
                {
                    return;
                }
            }

            // A light refresh still leaves offline mode when goonline is set, without clearing
            // anything.
            if (!doRefresh && goonline)
            {
                OfflineManager.GoOnline();
            }

            if ( doRefresh || resetCache)
            {
                // Full reload or cache reset: the connection cache and the offline file are
                // cleared and offline mode is left.
                ConnectionManager.ResetCache();
                OfflineManager.ClearOfflineFile();
                OfflineManager.GoOnline();
            }

            if (doRefresh || resetUserInfo)
            {
                DataSourceManager.DataSource.RestUserCache();
                RepositoryManager.ResetCache();
                RepositoryManager.Refresh(false);
            }

            if (isPreviouslyOffline)
            {
                UIManager.FrmMain.RefreshDataSources();
            }

            // The final redraw takes the repository-change path when changingRepository is set,
            // and the normal forced redraw otherwise.
            if (changingRepository)
            {
                UIManager.FrmMain.RefreshViewChangeRepository(true);
            }
            else
            {
                UIManager.FrmMain.RefreshView(true);
            }
        }

        /// <summary>
        /// Shows the free or the enterprise registration dialog according to the edition. It then
        /// updates the main window's control states when a main window exists.
        /// </summary>
        public static bool RegisterVersion()
        {
            bool result = RegistrationService.IsFreeEdition ? RegistrationManager.ShowRegisterFree() : RegistrationManager.ShowRegisterEnterprise(false);
            UIManager.FrmMain?.SetControlStates();
            return result;
        }

        /// <summary>
        /// Moves entries from one folder path to another in the current tree, private or shared. On
        /// a shared source that supports child group renames, only the folder entry itself is
        /// updated. Otherwise every entry whose group path ReplaceGroup changes, except the one
        /// with ignoreID, is cloned and saved in a single batch.
        /// </summary>
        public static void RenameGroup(string oldValue, string newValue, Guid ignoreID)
        {
            ConnectionDataSourceDestination destination;
            Connection[] root;
            BaseConnectionDataSource dataSource;
            if (PrivateConnectionManager.IsCurrent)
            {
                destination = ConnectionDataSourceDestination.PrivateConnections;
                root = PrivateConnectionManager.ConnectionsNoMultiGroup();
                dataSource = PrivateConnectionManager.PrivateDataSource;
            }
            else
            {
                destination = ConnectionDataSourceDestination.RootConnections;
                root = ConnectionManager.ConnectionsNoMultiGroup();
                dataSource = ConnectionManager.DataSource;
            }

            if (!PrivateConnectionManager.IsCurrent && dataSource.SupportsChildGroupRename)
            {
                // Only the first folder entry whose Group equals oldValue is renamed. If there is
                // none, or ReplaceGroup reports no change, nothing is saved. When offline, the
                // rename is also written to the offline store and entries are reloaded from it.
                Connection groupToRename = root.FirstOrDefault(c => c.ConnectionType == ConnectionType.Group && c.Group == oldValue);
                if (groupToRename != null && groupToRename.ReplaceGroup(oldValue, newValue))
                {
                    ConnectionManager.SaveConnection(ConnectionManager.DataSource, groupToRename, null, ConnectionDataSourceDestination.RootConnections, true);
                    if (OfflineManager.IsOffline)
                    {
                        OfflineManager.SaveRenameToOffline(dataSource, root, oldValue, newValue);
                        ConnectionManager.LoadConnectionsFromOffline(dataSource);
                    }
                }

                return;
            }

            List<Connection> renameList = new List<Connection>();

            foreach (Connection conn in root)
            {
                if (conn.ID == ignoreID)
                {
                    continue;
                }
                // ReplaceGroup changes the live entry in the tree; a deep clone of it is what gets
                // saved.
                if (conn.ReplaceGroup(oldValue, newValue))
                {
                    renameList.Add(conn.Clone(true, true));
                }
            }
            if (renameList.Count == 0)
            {
                return;
            }
            // BeginBatch and EndBatch bracket the saves, with EndBatch in finally so the batch is
            // closed even when a save throws.
            dataSource.BeginBatch();
            try
            {
                foreach (var connection in renameList)
                {
                    ConnectionManager.SaveConnection(dataSource, connection, null, destination);
                }
            }
            finally
            {
                dataSource.EndBatch();
            }
        }

        /// <summary>
        /// Opens the forum page through TrackingManager with the help campaign; ShowHelp and
        /// ShowHome below do the same for their pages.
        /// </summary>
        public static void ShowForum()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteForum, TrackingManager.CampaignHelp);
        }

        public static void ShowHelp()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteHelp, TrackingManager.CampaignHelp);
        }

        public static void ShowHome()
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteHome, TrackingManager.CampaignHelp);
        }

        /// <summary>
        /// Shows the repository list with current preselected, and returns the window's Repository
        /// once the dialog closes.
        /// </summary>
        public static RepositoryEntity SelectRepository(RepositoryEntity current)
        {
            using (SelectRepositoryWindow window = new SelectRepositoryWindow(RepositoryManager.Repositories, current))
            {
                window.Run();
                var repo = window.Repository;
                window.Destroy();
                return repo;
            }
        }

        /// <summary>
        /// Deletes an entry, or a folder together with every entry FindConnectionsInGroup returns
        /// for its path. Before anything is deleted, the user confirms a message that lists what
        /// the item contains. The parent folder is looked up first so it can be selected afterward.
        /// </summary>
        public static void RemoveConnection(Connection connection)
        {
            Connection parent = ActionManager.FindConnectionGroup(connection.ParentGroupName);
            List<Connection> connectionsToDel = new List<Connection>();
            if (UIManager.ShowYesNoQuestionMessage(GetExtendedConfirmationMessage(connection)) != System.Windows.Forms.DialogResult.Yes)
            {
                return;
            }
            if (ConnectionDefinitionManager.IsGroupType(connection, false))
            {
                connectionsToDel.AddRange(ActionManager.FindConnectionsInGroup(connection.GroupMain));
            }
            else
            {
                connectionsToDel.Add(connection);
            }

            ConnectionManager.DataSource.BeginBatch();
            try
            {
                // Delete rights are checked per entry inside the batch. The first denied entry
                // shows the message and returns, so entries handled before it stay deleted, while
                // EndBatch still runs in finally.
                foreach (Connection conn in connectionsToDel)
                {
                    CanSaveResult canDelete = SecurityService.CanDelete(conn);
                    if (!canDelete.Result)
                    {
                        UIManager.ShowAccessDenied(canDelete);
                        return;
                    }
                    // As in RenameConnection, a child is removed by changing its parent and saving
                    // the parent.
                    if (conn.Parent != null)
                    {
                        Connection parentConn = conn.Parent;
                        parentConn.RemoveChild(conn);
                        ConnectionManager.SaveConnection(ConnectionManager.DataSource, parentConn);
                    }
                    else
                    {
                        if (conn.Groups.Length > 1)
                        {
                            string message = String.Format(MsgResources.TheEntryXHasShortcutsItIsInYDifferentGroupsYouHaveToChooseToDeleteTheSelectedEntryOrAllOfThem, conn.Name, conn.Groups.Length);
                            System.Windows.Forms.DialogResult result = UIService.ShowYesNoCancelMessage(null, message, "Delete them all", "Cancel", "Delete only this entry");
                            // Cancel is the third button, "Delete only this entry", which removes
                            // just this shortcut; Yes, the first, deletes them all; No deletes nothing.
                            if (result == System.Windows.Forms.DialogResult.Cancel)
                            {
                                ConnectionManager.DeleteConnectionShortcut(ConnectionManager.DataSource, conn);
                            }
                            else if (result == System.Windows.Forms.DialogResult.Yes)
                            {
                                ConnectionManager.DeleteConnection(ConnectionManager.DataSource, conn);
                            }
                        }
                        else
                        {
                            ConnectionManager.DeleteConnection(ConnectionManager.DataSource, conn);
                        }
                    }
                }
            }
            finally
            {
                ConnectionManager.DataSource.EndBatch();
            }

            UIManager.FrmMain.RefreshView(false);
            if (parent != null)
            {
                UIManager.FrmMain.SelectConnection(parent);
            }
        }

        /// <summary>
        /// Creates a credential entry. The type picker offers only credentials, then the settings
        /// dialog for the picked credential type opens. The entry is added to the current data
        /// source only when both dialogs are accepted. connection only supplies the
        /// AllowAddEntryInGroup check, and a null connection skips it.
        /// </summary>
        public static void AddCredential(Connection connection, bool refresh = true)
        {
            if (!SecurityManager.AllowAdd || !ConnectionManager.IsReady)
            {
                UIManager.ShowErrorMessage(MsgResources.AccessDenied);
                return;
            }
            // With a null connection the ?. result is null, which does not equal false, so the
            // check passes.
            if (connection?.GroupDetails.AllowAddEntryInGroup == false)
            {
                UIManager.ShowErrorMessage(MsgResources.AddingEntryIsNotAllowedInThisGroup);
                return;
            }
            AddConnectionWindow creatorWindow = new AddConnectionWindow(new ItemTypeEnum[1] { ItemTypeEnum.Credential });
            int resCreatorWindow = creatorWindow.Run();
            if (resCreatorWindow != (int)ResponseType.Accept)
            {
                creatorWindow.Destroy();
                return;
            }
            Connection newCon = creatorWindow.SelectedConnection;
            creatorWindow.Destroy();

            // A picked entry without a group goes into the folder selected in the main window.
            if (String.IsNullOrEmpty(newCon.Group))
            {
                newCon.Group = UIManager.FrmMain.CurrentGroup;
            }
            ConnectionSettingsWindow window = new ConnectionSettingsWindow(newCon,
                CredentialTypeManager.Find(newCon.Credentials.CredentialType, newCon.Credentials.ConnectionSubType),
                true);
            ResponseType resWindow = (ResponseType)window.Run();
            window.Destroy();
            if (resWindow != ResponseType.Accept)
            {
                window.Destroy();
                return;
            }
            ConnectionManager.AddConnection(DataSourceService.DataSource, newCon);
            if (refresh)
            {
                UIManager.FrmMain.RefreshView(false);
            }
        }

        /// <summary>
        /// Same flow as AddCredential, for data entries. The settings descriptor comes from the
        /// entry's common data entry type and subtype.
        /// </summary>
        public static void AddDataEntry(Connection connection, bool refresh = true)
        {
            if (!SecurityManager.AllowAdd || !ConnectionManager.IsReady)
            {
                UIManager.ShowErrorMessage(MsgResources.AccessDenied);
                return;
            }
            if (connection?.GroupDetails.AllowAddEntryInGroup == false)
            {
                UIManager.ShowErrorMessage(MsgResources.AddingEntryIsNotAllowedInThisGroup);
                return;
            }
            AddConnectionWindow creatorWindow = new AddConnectionWindow(new ItemTypeEnum[1] { ItemTypeEnum.DataEntry });
            int resCreatorWindow = creatorWindow.Run();
            if (resCreatorWindow != (int)ResponseType.Accept)
            {
                creatorWindow.Destroy();
                return;
            }
            Connection newCon = creatorWindow.SelectedConnection;
            creatorWindow.Destroy();

            if (String.IsNullOrEmpty(newCon.Group))
            {
                newCon.Group = UIManager.FrmMain.CurrentGroup;
            }
            ConnectionSettingsWindow window = new ConnectionSettingsWindow(newCon,
                DataEntryConnectionTypeManager.Find(newCon.DataEntry.CommonConnectionType(), newCon.DataEntry.CommonConnectionSubType()),
                true);
            ResponseType resWindow = (ResponseType)window.Run();
            window.Destroy();
            if (resWindow != ResponseType.Accept)
            {
                window.Destroy();
                return;
            }
            ConnectionManager.AddConnection(DataSourceService.DataSource, newCon);
            if (refresh)
            {
                UIManager.FrmMain.RefreshView(false);
            }
        }

        /// <summary>
        /// Creates a session. The entry picked in the first dialog is used only for its
        /// ConnectionType. A fresh entry is built in the current folder, which is read before the
        /// picker opens. The settings dialog reruns for as long as it answers Reject, and only
        /// Cancel drops the entry; any other final answer adds it.
        /// </summary>
        public static void AddConnection(Connection connection, bool refresh = true)
        {
            if (!SecurityManager.AllowAdd || !ConnectionManager.IsReady)
            {
                UIManager.ShowErrorMessage(MsgResources.AccessDenied);
                return;
            }
            if (connection?.GroupDetails.AllowAddEntryInGroup == false)
            {
                UIManager.ShowErrorMessage(MsgResources.AddingEntryIsNotAllowedInThisGroup);
                return;
            }

            AddConnectionWindow creatorWindow = new AddConnectionWindow(new ItemTypeEnum[1] { ItemTypeEnum.Connection });
            string group = UIManager.FrmMain.CurrentGroup;
            int resCreatorWindow = creatorWindow.Run();
            if (resCreatorWindow != (int)ResponseType.Accept)
            {
                creatorWindow.Destroy();
                return;
            }
            var newCon = ConnectionManager.CreateNewConnection(group, string.Empty, creatorWindow.SelectedConnection.ConnectionType);
            creatorWindow.Destroy();
            ConnectionSettingsWindow window = new ConnectionSettingsWindow(newCon, ConnectionTypeManager.Find(newCon), true);
            // Reject reopens the same dialog on the same entry, keeping the edits made so far.
            do
            {
                resCreatorWindow = window.Run();
            }
            while (resCreatorWindow == (int)ResponseType.Reject);

            if (resCreatorWindow == (int)ResponseType.Cancel)
            {
                window.Destroy();
                return;
            }
            window.Destroy();
            ConnectionManager.AddConnection(DataSourceService.DataSource, newCon);
            if (refresh)
            {
                UIManager.FrmMain.RefreshView(false);
            }
        }

        /// <summary>
        /// General add. When the selected entry is a session, data entry, contact or script tool
        /// that the user may edit, it asks whether to add a sub-connection of it or a separate
        /// entry. The picked entry's kind then chooses the settings descriptor. A sub-connection is
        /// saved through its parent; other entries are added to the current data source.
        /// </summary>
        public static void AddEntry(Connection connection, bool refresh = true)
        {
            if (!SecurityManager.AllowAdd || !ConnectionManager.IsReady)
            {
                UIManager.ShowErrorMessage(MsgResources.AccessDenied);
                return;
            }
            if (connection?.GroupDetails.AllowAddEntryInGroup == false)
            {
                UIManager.ShowErrorMessage(MsgResources.AddingEntryIsNotAllowedInThisGroup);
                return;
            }

            bool asSubConnection = false;
            if (connection != null && SubConnectionManager.IsSupported && SecurityManager.CanEdit(connection).Result)
            {
                if (ConnectionDefinitionManager.IsSessionType(connection, true) ||
                    ConnectionDefinitionManager.IsDataEntryType(connection, true) ||
                    ConnectionDefinitionManager.IsContactType(connection, true) ||
                    ConnectionDefinitionManager.IsSessionScriptToolType(connection, true))
                {
                    // Yes, the first button, makes a sub-connection. No, the Cancel button,
                    // aborts. The third button, which returns Cancel, goes on with a normal entry.
                    System.Windows.Forms.DialogResult ret = UIManager.ShowYesNoCancelMessage(ImageResources.ApplicationRDMLarge, String.Format(MsgResources.PleaseChooseEitherToCreateASubConnectionOfXOrANewSession, connection.NameExpanded), UIResources.butNewSubConnection, UIResources.butCancel, UIResources.butNewEntry, null);
                    if (ret == System.Windows.Forms.DialogResult.Yes)
                    {
                        //Add sub connection
                        asSubConnection = true;
                    }
                    else if (ret == System.Windows.Forms.DialogResult.No)
                    {
                        return;
                    }
                }
            }
            AddConnectionWindow creatorWindow = new AddConnectionWindow(asSubConnection);
            // The default group is the selected entry's group, or empty when nothing is selected.
            // The other Add methods use the main window's current folder instead.
            string group = connection?.Group ?? string.Empty;

            int resCreatorWindow = creatorWindow.Run();
            if (resCreatorWindow != (int)ResponseType.Accept)
            {
                creatorWindow.Destroy();
                return;
            }
            Connection newCon = creatorWindow.SelectedConnection;
            creatorWindow.Destroy();
            // A picker accepted without a selection adds nothing.
            if (newCon == null)
            {
                return;
            }
            if (String.IsNullOrEmpty(newCon.Group))
            {
                newCon.Group = group;
            }

            IConnectionTypeDescriptor type;
            // Each entry kind has its own descriptor registry, keyed by that kind's type and
            // subtype fields. Plain sessions fall through to ConnectionTypeManager.
            switch (newCon.ConnectionType)
            {
                case ConnectionType.Group:
                    type = GroupConnectionTypeManager.Find(newCon.GroupDetails.GroupType, newCon.GroupDetails.ConnectionSubType);
                    break;

                case ConnectionType.DataEntry:
                    type = DataEntryConnectionTypeManager.Find(newCon.DataEntry.CommonConnectionType(), newCon.DataEntry.CommonConnectionSubType());
                    break;

                case ConnectionType.Contact:
                    type = ContactTypeManager.Find(newCon.MetaInformation.ContactType, newCon.MetaInformation.ConnectionSubType);
                    break;

                case ConnectionType.ExternalCredential:
                    type = CredentialTypeManager.Find(newCon.Credentials.CredentialType, newCon.Credentials.ConnectionSubType);
                    break;

                case ConnectionType.Sync:
                    type = SyncTypeManager.Find(newCon.Sync.SyncType, newCon.Sync.ConnectionSubType);
                    break;

                case ConnectionType.ExternalTool:
                    type = SessionToolTypeManager.Find(newCon.Tools.ConnectionType, newCon.Tools.ConnectionSubType);
                    break;
                // Teams entries return here, after the picker, with nothing opened or saved.
                case ConnectionType.Teams:
                    return;
                default:
                    type = ConnectionTypeManager.Find(newCon.ConnectionType, newCon.ConnectionSubType);
                    break;
            }

            ConnectionSettingsWindow window = new ConnectionSettingsWindow(newCon,
                type,
                true);
            do
            {
                resCreatorWindow = window.Run();
            }
            while (resCreatorWindow == (int)ResponseType.Reject);
            window.Destroy();

            // As in AddConnection, only Cancel discards; any other final answer saves.
            if (resCreatorWindow == (int)ResponseType.Cancel)
            {
                window.Destroy();
                return;
            }
            window.Destroy();
            if (asSubConnection)
            {
                // AddChild changes the selected entry in place, and saving that entry stores the
                // new sub-connection.
                connection.AddChild(newCon);
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
            }
            else
            {
                ConnectionManager.AddConnection(DataSourceService.DataSource, newCon);
            }
            if (refresh)
            {
                UIManager.FrmMain.RefreshView(false);
            }
        }

        /// <summary>
        /// Same flow as AddCredential, for folders. The descriptor is looked up from the folder's
        /// group type and the entry's subtype.
        /// </summary>
        public static void AddGroup(Connection connection, bool refresh = true)
        {
            if (!SecurityManager.AllowAdd || !ConnectionManager.IsReady)
            {
                UIManager.ShowErrorMessage(MsgResources.AccessDenied);
                return;
            }
            if (connection?.GroupDetails.AllowAddEntryInGroup == false)
            {
                UIManager.ShowErrorMessage(MsgResources.AddingEntryIsNotAllowedInThisGroup);
                return;
            }
            bool isNew = true;
            AddConnectionWindow creatorWindow = new AddConnectionWindow(new ItemTypeEnum[1] { ItemTypeEnum.Group });
            if (creatorWindow.Run() != (int)ResponseType.Accept)
            {
                creatorWindow.Destroy();
                return;
            }
            Connection newCon = creatorWindow.SelectedConnection;
            creatorWindow.Destroy();
            if (String.IsNullOrEmpty(newCon.Group))
            {
                newCon.Group = UIManager.FrmMain.CurrentGroup;
            }
            ConnectionSettingsWindow window = new ConnectionSettingsWindow(newCon,
                                                                           GroupConnectionTypeManager.Find(newCon.GroupDetails.GroupType, newCon.ConnectionSubType),
                                                                           isNew);

            ResponseType resWindow = (ResponseType)window.Run();
            window.Destroy();
            if (resWindow != ResponseType.Accept)
            {
                window.Destroy();
                return;
            }
            ConnectionManager.AddConnection(DataSourceService.DataSource, newCon);
            if (refresh)
            {
                UIManager.FrmMain.RefreshView(false);
            }
            window.Destroy();
        }

        /// <summary>
        /// Only XML file data sources take a master key here; any other source returns false. The
        /// previous key stays in OldMasterKey while SaveConnection(null) runs, is cleared right
        /// after, and then the options are saved.
        /// </summary>
        public static bool ChangeMasterKey()
        {
            BaseXmlConnectionDataSource xmlDataSource = ConnectionManager.DataSource as BaseXmlConnectionDataSource;
            if (xmlDataSource == null)
            {
                return false;
            }
            ChangeMasterKeyWindow window = new ChangeMasterKeyWindow();
            if (window.Run() == (int)ResponseType.Cancel)
            {
                window.Destroy();
                return false;
            }

            xmlDataSource.OldMasterKey = xmlDataSource.MasterKey;
            xmlDataSource.MasterKey = window.MasterKey.ToSecureString();

            // When PromptForMasterKeyPassword is off, the new key is read back out of its
            // SecureString into MasterKeyPassword.
            if (!xmlDataSource.PromptForMasterKeyPassword)
            {
                xmlDataSource.MasterKeyPassword = xmlDataSource.MasterKey.FromSecureString();
            }

            xmlDataSource.SaveConnection(null);

            xmlDataSource.OldMasterKey = null;

            OptionManager.SaveOptions(false);
            window.Destroy();
            return true;
        }

        /// <summary>
        /// Renames through a name dialog, acting only when the dialog answers Yes. A folder's new
        /// name is normalized and joined to its parent path, then RenameGroup moves every entry
        /// under the old path. Other entries get the new Name and are saved, through their parent
        /// when they are a child. Entries are then reloaded with RefreshConnections.
        /// </summary>
        public static void RenameConnection(Connection connection)
        {
            if (connection == null)
            {
                return;
            }
            if (!SecurityService.EnableEdit(connection))
            {
                return;
            }
            CanSaveResult canSaveResult = SecurityService.CanEdit(connection);
            if (!canSaveResult.Result)
            {
                UIService.ShowAccessDenied(canSaveResult);
                return;
            }
            EnterNewNameDialog window = new EnterNewNameDialog(connection.Name);
            try
            {
                if (window.Run() != (int)ResponseType.Yes)
                {
                    return;
                }

                if (connection.ConnectionType == ConnectionType.Group)
                {
                    string group = window.Name;
                    // Example: input \Servers\\Web\ trims to Servers\\Web, and the loop collapses
                    // it to Servers\Web. Under parent Root the new path becomes Root\Servers\Web.
                    // A backslash typed inside the name therefore creates a nested path.
                    group = group.Trim('\\');
                    // replace "\\" by "\" if any.
                    while (group.Contains(@"\\"))
                    {
                        group = group.Replace(@"\\", @"\");
                    }

                    string prefixParent = String.Empty;
                    if (!String.IsNullOrEmpty(connection.ParentGroupName)) prefixParent = connection.ParentGroupName + "\\";

                    string orgGroup = connection.GroupMain;
                    string newGroup = prefixParent + group;

                    // An unchanged path returns before any save or refresh; the finally block
                    // still destroys the dialog.
                    if (orgGroup == newGroup)
                    {
                        return;
                    }
                    // Guid.Empty matches no entry, so on the per-entry rename path the folder
                    // entry is renamed along with its contents.
                    RenameGroup(orgGroup, newGroup, Guid.Empty);
                }
                else
                {
                    connection.Name = window.Name;
                    if (connection.IsChild)
                    {
                        ConnectionService.SaveConnection(ConnectionService.DataSource, connection.Parent);
                    }
                    else
                    {
                        ConnectionService.SaveConnection(ConnectionService.DataSource, connection);
                    }
                }
                RefreshConnections();
            }
            finally
            {
                window.Destroy();
            }
        }

        public static void ShowLogFile(string text, string fileName, bool scrollToEnd, bool canClear)
        {
            UIManager.ShowLogFile(text, fileName, scrollToEnd, canClear);
        }

        public static void ApplicationLogs()
        {
            EmbeddedViewManager.OpenEmbeddedLogView();
        }

        public static void EditMyPersonalPrivateKey()
        {
            TemplateManager.EditMyPersonalPrivateKey();
        }

        /// <summary>
        /// Options are saved and data sources reloaded only when the dialog returns Ok; any other
        /// answer discards the changes.
        /// </summary>
        public static void DataSourceSystemSettings()
        {
            DataSourceSettingsWindow window = new DataSourceSettingsWindow(ConnectionManager.DataSource);
            if (window.Run() != (int)ResponseType.Ok)
            {
                window.Destroy();
                return;
            }
            OptionManager.SaveOptions(false);
            window.Destroy();
            //Reload DataSource
            UIManager.FrmMain.RefreshDataSources();
        }

        /// <summary>
        /// Redraws the tree after an add and reloads the all-entries view when offline. It then
        /// selects the new item: a folder by its group path, anything else by entry.
        /// </summary>
        private static void AfterAddRefresh(Connection connection)
        {
            UIManager.FrmMain.RefreshView(false);

            if (OfflineManager.IsOffline)
            {
                UIManager.FrmMain.LoadAllConnectionView(true);
            }

            if (connection.ConnectionType == ConnectionType.Group)
            {
                UIManager.FrmMain.SelectGroup(connection.Group);
            }
            else
            {
                UIManager.FrmMain.SelectConnection(connection);
            }
        }

        /// <summary>
        /// Searches the private tree when the view shows personal entries, and the shared tree
        /// otherwise; FindConnectionsInGroup makes the same choice.
        /// </summary>
        private static Connection FindConnectionGroup(string groupName)
        {
            if (UIService.ViewMode == ViewMode.PersonalConnectionTree)
            {
                return PrivateConnectionManager.FindConnectionGroup(groupName, true);
            }
            return ConnectionManager.FindConnectionGroup(groupName, true);
        }

        private static Connection[] FindConnectionsInGroup(string groupName)
        {
            if (UIService.ViewMode == ViewMode.PersonalConnectionTree)
            {
                return PrivateConnectionManager.FindConnectionsInGroup(groupName);
            }
            return ConnectionManager.FindConnectionsInGroup(groupName);
        }

        /// <summary>
        /// Depth-first search of a node and all its descendants for nodes whose string tag equals
        /// the group path or lies under it. Example: for A\B, the tags A\B and A\B\C match but A\BC
        /// does not, because the prefix test adds the backslash. A node without a string tag is not
        /// matched, but its children are still searched.
        /// </summary>
        private static ITreeListNode[] FindNodes(ITreeListNode nodeParam, string groupParam)
        {
            List<ITreeListNode> resSearch = new List<ITreeListNode>(1);
            string nodeTag = ((ITagNode)nodeParam).Tag as string;
            if (nodeTag != null)
            {
                if (nodeTag == groupParam || nodeTag.StartsWith(groupParam + "\\"))
                {
                    resSearch.Add(nodeParam);
                }
            }
            foreach (ITreeListNode childNode in nodeParam.Nodes)
            {
                ITreeListNode[] resSearchChildNodes = FindNodes(childNode, groupParam);
                if (resSearchChildNodes != null && resSearchChildNodes.Length > 0)
                {
                    resSearch.AddRange(resSearchChildNodes);
                }
            }
            return resSearch.ToArray();
        }

        /// <summary>
        /// Runs the shutdown sequence. An optional warning about open or checked-out sessions comes
        /// first. It then saves the tree state, the opened-session list, the default data source
        /// and the options, closes embedded views and terminates opened connections. Finally it
        /// shuts the application down when exit is set. Returns false only when the user answers No
        /// to the warning.
        /// </summary>
        private static bool ForceClose(bool exit = true, bool saveOpenedConnections = true)
        {
            bool isOpenedConnectionRelatedSessionsWarning = OptionManager.Options.CheckOpenedConnectionOnClose && OpenedConnectionManager.HasOpenedConnectionOnClose();
            bool isOpenedCheckedOutSessionsWarning = OptionManager.Options.CheckCheckedOutConnectionOnClose && ConnectionStateManager.HasCheckedOutEntriesByUser(SecurityManager.UserInfoID);
            if (isOpenedConnectionRelatedSessionsWarning || isOpenedCheckedOutSessionsWarning)
            {
                string msg = String.Empty;
                if (isOpenedConnectionRelatedSessionsWarning)
                {
                    msg += UIResources.lblSessionsAreOpened;
                }
                if (isOpenedCheckedOutSessionsWarning)
                {
                    if (!String.IsNullOrEmpty(msg))
                    {
                        msg += "\n";
                    }
                    msg += UIResources.lblSessionsAreCheckedOut;
                }
                System.Windows.Forms.DialogResult confirmClosing = UIManager.ShowYesNoCancelMessage(null, UIResources.lblDoYouReallyWantToCloseTheApplication, UIResources.butYes, UIResources.butNo, UIResources.butCloseAndDontAskAgain, msg);
                // The third button, close and don't ask again, comes back as Cancel. Both warning
                // options are turned off and saved, and closing continues. Yes simply continues.
                if (confirmClosing == System.Windows.Forms.DialogResult.Cancel)
                {
                    OptionManager.Options.CheckOpenedConnectionOnClose = false;
                    OptionManager.Options.CheckCheckedOutConnectionOnClose = false;
                    OptionManager.SaveOptions(false);
                }
                else if (confirmClosing == System.Windows.Forms.DialogResult.No)
                {
                    return false;
                }
            }
            UIManager.FrmMain.SaveTreeState();
            if (saveOpenedConnections)
            {
                PlayListManager.SaveOpenedConnections();
            }
            // With ReOpenLastDatasource on, the current source is marked as the default one in the
            // saved list.
            if (OptionManager.Options.ReOpenLastDatasource)
            {
                SetDefaultDatasource();
            }
            OptionManager.SaveOptions(false);
            EmbeddedViewManager.CloseAllEmbeddedView();
            OpenedConnectionManager.Terminate();

            if (exit)
            {
                // ApplicationManager.IsClosing, unlike this class's own flag, is set here and not
                // cleared before Shutdown.
                ApplicationManager.IsClosing = true;
                Services.Application.Shutdown();
            }

            return true;
        }

        /// <summary>
        /// Builds the contents part of the delete confirmation from a count of entries in the
        /// folder, taken only when includeConnections is set, and a count of sub-connections,
        /// joined as one sentence. Example: 3 entries holding 2 sub-connections in total give the
        /// XConnections text, then AndWithSpaces, then the XSubConnections text and a period. A
        /// count of 0 adds nothing, and a count of 1 uses the singular label.
        /// </summary>
        private static string GetConnectionsContain(Connection connection, bool includeConnections)
        {
            List<Connection> connsFound = new List<Connection> ();
            List<string> connsDescr = new List<string>();
            if (includeConnections)
            {
                // Counts the entries in the folder or below it, as the delete removes them.
                connsFound = (UIService.ViewMode == ViewMode.PersonalConnectionTree ? PrivateConnectionManager.Connections : ConnectionManager.Connections).Where(conn => conn.ID != connection.ID && conn.IsInFolder(connection.Group)).ToList();
                int connInGrpCount = connsFound.Count;
                if (connInGrpCount == 1)
                {
                    connsDescr.Add(UIResources.lblOneConnection);
                }
                if (connInGrpCount > 1)
                {
                    connsDescr.Add(string.Format(MsgResources.XConnections, connInGrpCount));
                }
            }
            // Sub-connections are counted on the entry itself and on every entry found above. For
            // a single entry connsFound stays empty, so only its own children count.
            var subconnectionCount = connection.Children.Length;
            connsFound.ForEach(conn => subconnectionCount += conn.Children.Length);
            if (subconnectionCount == 1)
            {
                connsDescr.Add(UIResources.lblOneSubConnection);
            }
            if (subconnectionCount > 1)
            {
                connsDescr.Add(String.Format(MsgResources.XSubConnections, subconnectionCount));
            }

            switch (connsDescr.Count)
            {
                case 0:
                    return String.Empty;

                case 1:
                    return connsDescr[0] + ".";

                case 2:
                    return connsDescr[0] + MsgResources.AndWithSpaces + connsDescr[1] + ".";

                default:
                    string str = connsDescr[0];
                    for (int i = 1; i < connsDescr.Count - 1; i++)
                    {
                        str += ", " + connsDescr[i];
                    }
                    str += MsgResources.AndWithSpaces + connsDescr[connsDescr.Count - 1] + ".";
                    return str;
            }
        }

        /// <summary>
        /// Chooses the folder or the session wording. Only the folder wording counts the entries
        /// under it. The contents part follows after a blank line when it is non-empty.
        /// </summary>
        private static string GetExtendedConfirmationMessage(Connection connection)
        {
            if (ConnectionDefinitionManager.IsGroupType(connection, false))
            {
                var message = String.Format(MsgResources.DoYouReallyWantToDeleteTheGroupX, connection.GroupMain);
                string secondaryMessage = GetConnectionsContain(connection, true);
                if (!String.IsNullOrEmpty(secondaryMessage))
                {
                    message += Environment.NewLine + Environment.NewLine + MsgResources.ThisGroupContains + secondaryMessage;
                }
                return message;
            }
            else
            {
                var message = String.Format(MsgResources.DoYouReallyWantToDeleteTheSessionX, connection.NameExpanded);
                string secondaryMessage = GetConnectionsContain(connection, false);
                if (!String.IsNullOrEmpty(secondaryMessage))
                {
                    message += Environment.NewLine + Environment.NewLine + MsgResources.ThisSessionContains + secondaryMessage;
                }
                return message;
            }
        }

        /// <summary>
        /// Marks each listed source whose ID matches the current source as default and clears the
        /// flag on all others, then saves the options. Nothing changes when there is no current
        /// source.
        /// </summary>
        private static void SetDefaultDatasource()
        {
            if (ConnectionManager.DataSource == null)
            {
                return;
            }
            foreach (BaseConnectionDataSource bcds in OptionManager.Options.DataSourceList)
            {
                bcds.IsDefault = bcds.ID == ConnectionManager.DataSource.ID;
            }
            OptionManager.SaveOptions(false);
        }
    }
}
