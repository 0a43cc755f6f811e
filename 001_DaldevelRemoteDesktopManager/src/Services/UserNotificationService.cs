/*
 * Observer-style notification service contract: callbacks of the UserNotificationDelegate type are
 * added and removed, IUserNotification objects are posted, and a status tooltip takes a title,
 * message and image.
 */
using Core;
using Core.Graphics;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    public delegate void UserNotificationDelegate(IUserNotification notification);

    public interface IUserNotificationService : IService
    {
        void AddObserver(UserNotificationDelegate notificationDelegate);

        void Post(IUserNotification notification);

        void RemoveObserver(UserNotificationDelegate notificationDelegate);

        void ShowStatusToolTip(string title, string message, IImage image);
    }
}
