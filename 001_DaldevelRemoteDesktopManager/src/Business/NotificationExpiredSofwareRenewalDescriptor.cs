/*
 * Raises software renewal notifications from each data entry's SoftwareExpiration date. Expiry
 * comes from the connection's IsExpiredSoftwareRenewal property. The expiring warning uses
 * GetExpirationDays with a window length read from the options, so it depends on that setting and
 * on the current time. Refresh scans the cached connections and then the private ones, stamping
 * each notification with the date, ID and source, and View selects the entry by ID.
 */
using System;
using System.Collections.Generic;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredSofwareRenewalDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredSofwareRenewalDescriptor()
            : base("ExpiredSofwareRenewal", null, null)
        {
        }

        /// <summary>
        /// A result of -1 signals a missing date, and callers must treat it like a past date, which
        /// IsExpiring does through its days &lt;= 0 test. When a date is set, days round up: 4.1
        /// days ahead gives 5.
        /// </summary>
        public static int GetExpirationDays(Connection connection)
        {
            if (connection == null || !connection.DataEntry.SoftwareExpiration.HasValue) { return -1; }
            return (int)Math.Ceiling((connection.DataEntry.SoftwareExpiration.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.DataEntry.SoftwareExpiration.HasValue) { return false; }
            if (OptionService.Options.NotificationExpiringSoftwareRenewalDays < 1) { return false; } // 0 disable the notification

            var days = GetExpirationDays(connection);
            // Dates already reached, and the -1 sentinel, stop here before the window test.
            if (days <= 0) { return false; }
            // With the option at 30, a date 29.2 days ahead gives 30 and warns, while one 30.1
            // days ahead gives 31 and does not.
            if (days > OptionService.Options.NotificationExpiringSoftwareRenewalDays) { return false; }

            return true;
        }

        public override NotificationInfo[] Refresh()
        {
            var notifications = new List<NotificationInfo>();

            foreach (var c in ConnectionService.ConnectionsCache)
            {
                NotificationInfo notification = null;

                // Expired wins over expiring, and an entry matching neither gets no notification.
                if (c.IsExpiredSoftwareRenewal)
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiredRenewal, NotificationInfoType.Expiration, NotificationInfoLevel.Critical,  ImageResources.DataEntrySerialSmall);
                }
                else if (IsExpiring(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiringSoftware, NotificationInfoType.Expiration, NotificationInfoLevel.Warning,  ImageResources.DataEntrySerialSmall);
                    notification.Days = GetExpirationDays(c);
                }

                if (notification != null)
                {
                    // Date is set for both levels, so an expired entry still shows its renewal
                    // date.
                    notification.Date = c.DataEntry.SoftwareExpiration;
                    notification.ConnectionID = c.ID.ToString();
                    notification.SourceDestination = ConnectionDataSourceDestination.Cache;
                    notification.SourceName = c.NameFormatted;

                    notifications.Add(notification);
                }
            }

            foreach (var c in PrivateConnectionService.Connections)
            {
                NotificationInfo notification = null;

                if (c.IsExpiredSoftwareRenewal)
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiredRenewal, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageResources.DataEntrySerialSmall);
                }
                else if (IsExpiring(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiringSoftware, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.DataEntrySerialSmall);
                    notification.Days = GetExpirationDays(c);
                }

                if (notification != null)
                {
                    notification.Date = c.DataEntry.SoftwareExpiration;
                    notification.ConnectionID = c.ID.ToString();
                    notification.SourceDestination = ConnectionDataSourceDestination.Private;
                    // Private marks entries from the second loop.
                    notification.SourceName = c.NameFormatted;

                    notifications.Add(notification);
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
