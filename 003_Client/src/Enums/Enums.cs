namespace Client.Enums
{
	/// <summary>
	/// How a remote screen fits its tab.
	/// </summary>
	public enum DisplayStyle
	{
		Scale,
		Fit,
		Real
	}

	/// <summary>
	/// The buttons a dashboard can show.
	/// </summary>
	public enum DashboardActionType
	{
		OPEN_SESSION,
		CLOSE_SESSION,
		EDIT_SESSION,
		ADD_ENTRY,
		ADD_SESSION,
		ADD_FOLDER,
		ADD_CREDENTIALS,
		ADD_DATA_ENTRY,
		ADMIN_SYSTEM_SETTINGS
	}
}
