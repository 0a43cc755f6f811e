namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Sub-entries: a local data source keeps them inside their parent entry.
	/// </summary>
	public static class SubConnectionManager
	{
		public static bool IsSupported => true;
	}
}
