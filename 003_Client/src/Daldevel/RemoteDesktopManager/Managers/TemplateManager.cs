namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Templates and personal settings kept by a server data source.
	/// </summary>
	public static class TemplateManager
	{
		/// <summary>
		/// The personal private key is kept by a server data source; a local source keeps the
		/// key of each entry in the entry itself.
		/// </summary>
		public static void EditMyPersonalPrivateKey()
		{
			UIManager.ShowWarningMessage(Properties.UIResources.lblFeatureNotSupported);
		}
	}
}
