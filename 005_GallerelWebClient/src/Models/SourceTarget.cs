/*
 * Takes two consecutive ids from lastId: 10 gives source 10 and target 11; the caller's variable
 * is not advanced.
 */
namespace Gallerel.WebClient.Models
{
    public class SourceTarget
    {
        public SourceTarget(long lastId)
        {
            this.SourceUUID = lastId++;
            this.TargetUUID = lastId++;
        }

        public long SourceUUID { get; set; }
        public long TargetUUID { get; set; }
    }
}
