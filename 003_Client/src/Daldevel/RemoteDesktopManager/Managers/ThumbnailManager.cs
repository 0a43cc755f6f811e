using System;
using System.Linq;
using Client.Interfaces;
using Client.Views.Embedded;

namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// The thumbnails of the open sessions, for the thumbnail overview.
	/// </summary>
	public static class ThumbnailManager
	{
		public static event Action<IEmbeddedView> OnOpened;

		public static event Action<IEmbeddedView> OnClosed;

		/// <summary>
		/// Set while the thumbnail overview is shown.
		/// </summary>
		public static bool CaptureThumbnails { get; set; }

		public static ThumbnailInfo[] GetThumbnails(int width, int height)
		{
			return EmbeddedViewManager.SessionTabs.Select(c => c.EmbeddedView.GetThumbnail(width, height)).ToArray();
		}

		public static void Opened(IEmbeddedView view)
		{
			OnOpened?.Invoke(view);
		}

		public static void Closed(IEmbeddedView view)
		{
			OnClosed?.Invoke(view);
		}
	}
}
