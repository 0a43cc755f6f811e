/*
 * Raises hardware warranty notifications from each connection's MetaInformation.Warranty date. The
 * connection's own IsExpiredWarranty property decides expiry. IsExpiring warns when the days left,
 * rounded up, fall within the window set by NotificationExpiringWarrantyDays, and a setting below
 * 1 turns warnings off. Refresh applies these tests to the cached connections and then the private
 * ones, skipping null collections and null items, and View selects the chosen entry by ID.
 */
using System;
using System.Collections.Generic;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredWarrantyDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredWarrantyDescriptor()
            : base("ExpiredWarranty", null, null)
        {
        }

        /// <summary>
        /// A result of -1 stands for a missing warranty date; otherwise days round up, so a
        /// warranty ending 0.3 days from now gives 1.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection == null || !connection.MetaInformation.Warranty.HasValue) { return -1; }

            return (int)Math.Ceiling((connection.MetaInformation.Warranty.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.MetaInformation.Warranty.HasValue) { return false; }
            if (OptionService.Options.NotificationExpiringWarrantyDays < 1) { return false; }

            var days = GetExpirationDays(connection);
            // Zero or a negative number, including the -1 sentinel, means the date is reached or
            // missing, so the case is left to the expired test.
            if (days <= 0) { return false; }
            // With the option at 60, 59.5 days left gives 60 and warns, while 60.2 days gives 61
            // and is skipped.
            if (days > OptionService.Options.NotificationExpiringWarrantyDays) { return false; }

            return true;
        }

        public override NotificationInfo[] Refresh()
        {
            var notifications = new List<NotificationInfo>();

            // Each collection is checked for null before the loop and each entry inside it as
            // well, so a source that is not loaded simply adds nothing.
            if (ConnectionService.ConnectionsCache != null)
            {
                foreach (var c in ConnectionService.ConnectionsCache)
                {
                    if (c == null) { continue; }

                    NotificationInfo notification = null;

                    // Expired takes priority, and only warnings get Days.
                    if (c.IsExpiredWarranty)
                    {
                        notification = CreateNotificationInfo(MsgResources.NotiticationExpiredWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageResources.SectionHardwareSmall);
                    }
                    else if (IsExpiring(c))
                    {
                        notification = CreateNotificationInfo(MsgResources.NotiticationExpiringWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.SectionHardwareSmall);
                        notification.Days = GetExpirationDays(c);
                    }

                    if (notification != null)
                    {
                        // The warranty date is copied onto both levels, alongside the ID that View
                        // uses later.
                        notification.Date = c.MetaInformation.Warranty;
                        notification.ConnectionID = c.ID.ToString();
                        notification.SourceDestination = ConnectionDataSourceDestination.Cache;
                        notification.SourceName = c.NameFormatted;

                        notifications.Add(notification);
                    }
                }
            }

            if (PrivateConnectionService.Connections != null)
            {
                foreach (var c in PrivateConnectionService.Connections)
                {
                    if (c == null) { continue; }

                    NotificationInfo notification = null;

                    if (c.IsExpiredWarranty)
                    {
                        notification = CreateNotificationInfo(MsgResources.NotiticationExpiredWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageResources.SectionHardwareSmall);
                    }
                    else if (IsExpiring(c))
                    {
                        notification = CreateNotificationInfo(MsgResources.NotiticationExpiringWarranty, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.SectionHardwareSmall);
                        notification.Days = GetExpirationDays(c);
                    }

                    if (notification != null)
                    {
                        notification.Date = c.MetaInformation.Warranty;
                        notification.ConnectionID = c.ID.ToString();
                        notification.SourceDestination = ConnectionDataSourceDestination.Private;
                        // Private marks entries from the second collection.
                        notification.SourceName = c.NameFormatted;

                        notifications.Add(notification);
                    }
                }
            }

            return notifications.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.SelectConnection(notification.ConnectionID);
            return true;
        }
    }
}
