/*
 * Declares one operation, which returns a Settings object from its implementer.
 */
using Gallerel.Model.Api.v5;

namespace Gallerel.WebApi.Extensions
{
    internal interface IExternalInstanceInterface
    {
        Settings GetSettings();
    }
}
