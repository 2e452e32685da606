/*
 * Serves one stored monitor agent configuration backup as a downloadable JSON file. It looks the
 * backup up by id and answers 404 when there is none or it has no configuration bytes. Otherwise
 * it streams the bytes with a file name built from the agent's name and the id. Any exception
 * becomes a Response_Exception answer.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swagger.Net.Annotations;
using Gallerel.WebApi.Attributes;
using Error = IBSS.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebApi.ApiControllers
{
    /// <summary>
    /// The stored backups of monitor agents' configurations (listed per agent by
    /// MonitorAgentsController); administrators only.
    /// </summary>
    [RoutePrefix("api/MonitorAgentConfigurationBackups")]
    [GallerelAuthorization(ProtectionLevels.Administrator)]
    public class MonitorAgentConfigurationBackupsController : BaseApiController
    {
        /// <summary>
        /// The backup's configuration as a JSON file named after its agent and id.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(byte[]))]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(Error))]
        [Route("{id:int}/File")]
        [HttpGet]
        public HttpResponseMessage File(int id)
        {
            try
            {
                var backup = MonitorAgentConfigurationBackupManager.GetByMonitorAgentConfigurationBackupId(id);

                if (backup?.Configuration == null)
                    return Response_NotFound("404", "Not Found", $"The provided Monitoring Agent Configuration Backup id '{id}' does not match with any of the existing Monitoring Agent Configuration Backups.");

                // Interpolating a null agent leaves the name part empty, so backup 12 without a
                // MonitorAgent downloads as "-configuration-12.json".
                return Response_File(new MemoryStream(backup.Configuration), "application/json", $"{backup.MonitorAgent?.Name}-configuration-{id}.json");
            }
            catch (Exception ex)
            {
                return Response_Exception(ex, "Could not get the Monitoring Agent Configuration Backup file");
            }
        }
    }
}
