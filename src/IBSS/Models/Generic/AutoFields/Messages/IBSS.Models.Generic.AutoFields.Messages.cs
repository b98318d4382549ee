namespace IBSS.Models.Generic.AutoFields.Messages
{
    /// <summary>
    /// The text shown when a required input is left empty.
    /// </summary>
    public class MessageRequired
    {
        public string Required { get; set; }
    }
}
