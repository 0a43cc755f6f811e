/*
 * Raises credit card expiration notifications from the card's expiration date. GetExpirationDays
 * turns that date into whole days left, and IsExpired and IsExpiring split the result at zero and
 * at 90. Refresh applies these tests to the cached connections and then to the private ones,
 * tagging each notification with its source. View selects the entry by the stored ID.
 */
using System;
using System.Collections.Generic;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredCreditCardDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredCreditCardDescriptor()
            : base("ExpiredCreditCard", null, null)
        {
        }

        /// <summary>
        /// Returns null unless the connection is a data entry holding a credit card part with a set
        /// expiration date. Days are rounded up: 2.3 days ahead gives 3, and half a day past gives
        /// Math.Ceiling(-0.5), which is 0.
        /// </summary>
        public static int? GetExpirationDays(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.DataEntry) { return null; }
            if (connection.DataEntry.Find(DataEntryConnectionType.CreditCard, string.Empty) == null || !connection.DataEntry.CreditCardExpirationDate.HasValue) { return null; }

            return (int)Math.Ceiling((connection.DataEntry.CreditCardExpirationDate.Value - DateTime.Now).TotalDays);
        }

        public static bool IsExpired(Connection connection)
        {
            // A null connection or a missing date counts as not expired rather than throwing.
            if (connection == null || !connection.DataEntry.CreditCardExpirationDate.HasValue) { return false; }
            var days = GetExpirationDays(connection);
            if (!days.HasValue) { return false; }
            // A result of 0 means the date passed within the last partial day, so it counts as
            // expired.
            if (days <= 0) { return true; }
            return false;
        }

        public static bool IsExpiring(Connection connection)
        {
            if (connection == null || !connection.DataEntry.CreditCardExpirationDate.HasValue) { return false; }
            var days = GetExpirationDays(connection);
            if (!days.HasValue) { return false; }
            // The expiring window is fixed at 1 to 90 days inclusive rather than read from
            // options: exactly 90.0 days left gives 90 and qualifies, while 90.4 gives 91 and does
            // not.
            if (days > 0 && days <= 90) { return true; }
            return false;
        }

        public override NotificationInfo[] Refresh()
        {
            var notifications = new List<NotificationInfo>();

            foreach (var c in ConnectionService.ConnectionsCache)
            {
                NotificationInfo notification = null;

                // Expired is checked first. Because both tests share GetExpirationDays, a card
                // cannot satisfy both, and a card with no date satisfies neither.
                if (IsExpired(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiredCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageResources.DataEntryCreditCardSmall);
                }
                else if (IsExpiring(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiringCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.DataEntryCreditCardSmall);
                    // GetValueOrDefault does not fall back to zero here, since IsExpiring already
                    // required a value.
                    notification.Days = GetExpirationDays(c).GetValueOrDefault();
                }

                if (notification != null)
                {
                    // No Date is set on these notifications, only the ID, source and name.
                    notification.ConnectionID = c.ID.ToString();
                    notification.SourceDestination = ConnectionDataSourceDestination.Cache;
                    notification.SourceName = c.NameFormatted;

                    notifications.Add(notification);
                }
            }

            foreach (var c in PrivateConnectionService.Connections)
            {
                NotificationInfo notification = null;

                if (IsExpired(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiredCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageResources.DataEntryCreditCardSmall);
                }
                else if (IsExpiring(c))
                {
                    notification = CreateNotificationInfo(MsgResources.NotiticationExpiringCreditCard, NotificationInfoType.Expiration, NotificationInfoLevel.Warning, ImageResources.DataEntryCreditCardSmall);
                    notification.Days = GetExpirationDays(c).GetValueOrDefault();
                }

                if (notification != null)
                {
                    notification.ConnectionID = c.ID.ToString();
                    // Private marks cards found in the second loop.
                    notification.SourceDestination = ConnectionDataSourceDestination.Private;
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
