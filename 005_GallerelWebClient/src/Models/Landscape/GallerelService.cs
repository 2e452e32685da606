/*
 * Landscape node type adding nothing to the serialized JTKNode fields.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Landscape
{
    public class GallerelService : JTKNode
    {
    }
}
