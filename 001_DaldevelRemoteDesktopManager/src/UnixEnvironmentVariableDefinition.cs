namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Use to define an environment variable with no namespace
    /// </summary>
    public class UnixEnvironmentVariableDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the environment variable.</param>
        /// <param name="value">The value of the environment variable.</param>
        public UnixEnvironmentVariableDefinition(string name, string value)
        {
            // Name and value pair with no validation; either may be null or empty.
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The name of the environment variable.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value of the environment variable.
        /// </summary>
        public string Value { get; set; }
    }
}
