/*
 * Landscape group type adding nothing to the serialized JTKGroup fields.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Landscape
{
    public class GallerelSystem : JTKGroup
    {
    }
}
