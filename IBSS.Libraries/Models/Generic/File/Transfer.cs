namespace IBSS.Libraries.Models.Generic.File
{
    /// <summary>
    /// A file sent over the API: its name, content type and bytes.
    /// </summary>
    public class Transfer
    {
        public string Name { get; set; }

        public string ContentType { get; set; }

        public byte[] Content { get; set; }
    }
}
