namespace Client.Models
{
	/// <summary>
	/// A FreeRDP error code that ended or broke an RDP session.
	/// </summary>
	public delegate void ErrorCodeReceived(int code);
}
