namespace IBSS.Models.Generic
{
    /// <summary>
    /// The settings as a JSON string, with the JSON schema of the form that edits them.
    /// </summary>
    public class RemoteConfiguration
    {
        public string Settings { get; set; }
        public string Schema { get; set; }
    }
}
