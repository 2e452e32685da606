/*
 * Standard edit card carrying an optional time-interval configuration id, where null means none is
 * set.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Cards
{
    public class TimeIntervalEditCard : StandardEditCard
    {
        public int? TimeIntervalConfigurationId { get; set; }
    }
}
