/*
 * Empty class with only a parameterless constructor and no members.
 */
using Gallerel.WebClient.Models.Parts.Base;

namespace Gallerel.WebClient.Models.Parts
{
    public class BaseMainPart
    {
        public BaseMainPart()
        {
        }
    }
}
