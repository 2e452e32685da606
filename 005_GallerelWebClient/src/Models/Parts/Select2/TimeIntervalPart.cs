/*
 * Extends DefaultPart with a TimeIntervalHelper name and an OnlyOneTimeInterval flag.
 */
namespace Gallerel.WebClient.Models.Parts.Select2
{
    public class TimeIntervalPart : DefaultPart
    {
        public string TimeIntervalHelper { get; set; }
        public bool OnlyOneTimeInterval { get; set; }
    }
}
