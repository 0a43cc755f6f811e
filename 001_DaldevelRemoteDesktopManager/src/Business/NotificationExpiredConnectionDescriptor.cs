/*
 * Builds notifications for expired and expiring entries by scanning the shared connection cache
 * and then the private connections with the same rules. An entry that is expired, either by
 * ConnectionStatusManager or by its own IsExpired flag, gets a critical notification. Otherwise,
 * an entry that is expiring gets a warning carrying its remaining days. Each notification keeps
 * the entry ID and a source marker telling which collection it came from, and View uses that ID to
 * select the entry.
 */
using System.Collections.Generic;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredConnectionDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredConnectionDescriptor()
            : base("ExpiredConnection", null, null)
        {
        }

        public override NotificationInfo[] Refresh()
        {
            var notifications = new List<NotificationInfo>();

            foreach (var c in ConnectionService.ConnectionsCache)
            {
                if (c == null) { continue; }

                NotificationInfo notification = null;

                // Expired is tested first, so an entry that is both expired and expiring produces
                // only the critical notification.
                if (ConnectionStatusManager.IsExpired(c) || c.IsExpired)
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiredEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageService.GetSmallImage(c));
                }
                else if (ConnectionStatusManager.IsExpiring(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiringEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageService.GetSmallImage(c));
                    // Days is filled only for warnings; critical notifications leave it at its
                    // default.
                    notification.Days = ConnectionStatusManager.GetExpirationDays(c);
                }

                if (notification != null)
                {
                    // Date, ID and source are set after the branch so that both levels share them;
                    // an entry matching neither test leaves notification null and is skipped.
                    notification.Date = c.MetaInformation.Expiration;
                    notification.ConnectionID = c.ID.ToString();
                    notification.SourceDestination = ConnectionDataSourceDestination.Cache;
                    notification.SourceName = c.NameFormatted;

                    notifications.Add(notification);
                }
            }

            foreach (var c in PrivateConnectionService.Connections)
            {
                NotificationInfo notification = null;

                if (ConnectionStatusManager.IsExpired(c) || c.IsExpired)
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiredEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageService.GetSmallImage(c));
                }
                else if (ConnectionStatusManager.IsExpiring(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiringEntry, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageService.GetSmallImage(c));
                    notification.Days = ConnectionStatusManager.GetExpirationDays(c);
                }

                if (notification != null)
                {
                    notification.Date = c.MetaInformation.Expiration;
                    notification.ConnectionID = c.ID.ToString();
                    // Private marks entries found by this second loop, so the receiver can tell
                    // them apart from cached ones.
                    notification.SourceDestination = ConnectionDataSourceDestination.Private;
                    notification.SourceName = c.NameFormatted;

                    notifications.Add(notification);
                }
            }

            return notifications.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            // Selection uses the stored ID string; the notification's source is not consulted
            // here.
            ActionService.SelectConnection(notification.ConnectionID);
            return true;
        }
    }
}
