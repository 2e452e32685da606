using Gallerel.Model.Api.v1_0;

namespace Gallerel.WebApi.Extensions
{
    internal interface IExternalInstanceInterface
    {
        Settings GetSettings();
    }
}
