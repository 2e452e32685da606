namespace IBSS.Libraries.Models.Generic.Api.Collection_Json
{
    /// <summary>
    /// The error of a collection.
    /// </summary>
    public class Error
    {
        public string Title { get; set; }

        public string Code { get; set; }

        public string Message { get; set; }
    }
}
