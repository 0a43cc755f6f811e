namespace Client.Views.Controls
{
	/// <summary>
	/// Tag of a folder row: its full path.
	/// </summary>
	public class StringTag
	{
		public StringTag(string value)
		{
			this.Value = value;
		}

		public string Value { get; }
	}

	/// <summary>
	/// Tag of the root row.
	/// </summary>
	public class IntTag
	{
		public IntTag(int value)
		{
			this.Value = value;
		}

		public int Value { get; }
	}
}
