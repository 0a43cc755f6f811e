/*
 * Produces at most one critical notification, raised when online backup is supported and its
 * subscription has expired. Viewing that notification opens the backup subscription view.
 */
using System.Collections.Generic;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NotificationExpiredOnlineBackupDescriptor : NotificationInfoDescriptor
    {
        public NotificationExpiredOnlineBackupDescriptor()
            : base("ExpiredOnlineBackup", null, null)
        {
        }

        public override NotificationInfo[] Refresh()
        {
            List<NotificationInfo> notifications = new List<NotificationInfo>();

            // Both conditions are required, so an unsupported backup never reports expiry and the
            // list comes back empty.
            if (BackupService.IsSupported && BackupService.IsExpired)
            {
                notifications.Add(CreateNotificationInfo(MsgResources.NotiticationExpiredOnlineBackup, NotificationInfoType.Expiration, NotificationInfoLevel.Critical, ImageResources.RibbonRDMOBackupSmall));
            }

            return notifications.ToArray();
        }

        public override bool View(NotificationInfo notification)
        {
            ActionService.ViewBackupSubscription();
            return true;
        }
    }
}
