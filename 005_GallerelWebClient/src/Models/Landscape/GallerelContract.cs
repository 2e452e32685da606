/*
 * Landscape node type with no members beyond the serialized JTKNode fields.
 */
using System.Web;

namespace Gallerel.WebClient.Models.Landscape
{
    public class GallerelContract : JTKNode
    {

    }
}
