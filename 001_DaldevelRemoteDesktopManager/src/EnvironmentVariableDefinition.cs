namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Use to define an environment variable with no namespace
    /// </summary>
    public class EnvironmentVariableDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the environment variable.</param>
        /// <param name="example">An example of the environment variable.</param>
        public EnvironmentVariableDefinition(string name, string example)
        {
            // Description stays null with this constructor.
            Example = example;
            Name = name;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The name of the environment variable.</param>
        /// <param name="description">The description of the environment variable.</param>
        /// <param name="example">An example of the environment variable.</param>
        public EnvironmentVariableDefinition(string name, string description, string example)
        {
            // Assigns all three properties; the shorter overload leaves Description null.
            Description = description;
            Example = example;
            Name = name;
        }

        /// <summary>
        /// May be null when built with the two-argument constructor.
        /// </summary>
        public string Description { get; set; }
        public string Example { get; set; }
        /// <summary>
        /// The name of the environment variable.
        /// </summary>
        public string Name { get; set; }
    }
}
