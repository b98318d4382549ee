namespace IBSS.Models.Generic.File
{
    /// <summary>
    /// A file handed back to the caller: its name, its content type and its bytes.
    /// </summary>
    public class Transfer
    {
        public string FileName { get; set; }
        public string ContentType { get; set; }
        public byte[] Content { get; set; }
    }
}
