namespace Nodinite.Agent.Core.Models
{
    /// <summary>
    /// The settings that every agent has; an agent's own settings derive from it.
    /// </summary>
    public class BaseSettingsModel
    {
        public string Environment { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// The name of the culture that dates and times are written in, such as "en-US".
        /// </summary>
        public string CultureInfo { get; set; }
        public bool Debug { get; set; }
    }

    /// <summary>
    /// The body that an action posts: the resource it acts on and its data as a JSON string.
    /// </summary>
    public class ActionPostRequest
    {
        public string ResourceName { get; set; }
        public string CategoryName { get; set; }
        public string ApplicationName { get; set; }
        public string Data { get; set; }
    }
}
