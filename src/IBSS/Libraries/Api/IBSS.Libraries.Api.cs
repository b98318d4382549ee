namespace IBSS.Libraries.Api
{
    /// <summary>
    /// The body of an HTTP answer, as text.
    /// </summary>
    public class ApiResponse
    {
        public string Body { get; set; }
    }
}
