namespace Daldevel.RemoteDesktopManager.Managers
{
	/// <summary>
	/// Checks done when the main window opens.
	/// </summary>
	public static class MainFormManager
	{
		/// <summary>
		/// Checks the stored registration with the licence server; a copy without a valid serial
		/// stays an unregistered free edition.
		/// </summary>
		public static void CheckRegistration()
		{
			RegistrationError error = Kernel.RegistrationService.CheckRegistration();
			LogManager.LogDebug("Registration: " + error);
		}
	}
}
