namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A command that a kind of entry offers on an entry, such as copying one of its fields.
    /// </summary>
    public class ConnectionCustomAction
    {
        public delegate bool ExecuteActionHandler(object sender, Connection connection);

        public delegate bool IsEnabledActionHandler(object sender, Connection connection);

        public ConnectionCustomAction(string text, string svgName, ExecuteActionHandler execute, IsEnabledActionHandler isEnabled)
        {
            this.Text = text;
            this.SvgName = svgName;
            this.Execute = execute;
            this.IsEnabled = isEnabled;
        }

        public string Text { get; }

        public string SvgName { get; }

        public ExecuteActionHandler Execute { get; }

        public IsEnabledActionHandler IsEnabled { get; }
    }
}
