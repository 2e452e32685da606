/*
 * Prepares configuration objects for export by filling in or stripping data on the objects passed
 * in. Custom fields and attachment metadata get their stored file bytes loaded and Base64-encoded,
 * and table metadata gets its default table values. A log view is reloaded by id with its roles,
 * columns, group-by fields and related systems, message types, services, integrations and log
 * agents. Services, contracts, systems, endpoints, message types and integrations instead have
 * file data cleared from their custom values and some cross-links set to null. Most Complement
 * methods change their inputs in place and return a new list holding those same objects.
 */
using IBSS.Libraries.Common;
using IBSS.Libraries.Common.Cache;
using Gallerel.Model.Config;
using Gallerel.WebApi.ApiControllers;
using System.Collections.Generic;
using System.Linq;
using GallerelSystem = Gallerel.Model.Config.System;

namespace Gallerel.WebApi.Helper
{
    /// <summary>
    /// Helper for handling Exports.
    /// </summary>
    internal class ExportHelper : BaseApiController
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("Gallerel Web API - Export");

        /// <summary>
        /// ExportHandler
        /// </summary>
        internal ExportHelper() : base()
        {
            _log.Debug("Init Export Handler");
        }


        /// <summary>
        /// Each field goes through ComplementCustomField. The returned list is new, but its
        /// elements are the input instances, now modified.
        /// </summary>
        internal IEnumerable<CustomField> ComplementCustomFields(List<CustomField> customFields)
        {
            _log.Debug("Started Complement of Custom Fields");
            List<CustomField> complementedCustomFields = new List<CustomField>();

            foreach (var customField in customFields)
            {
                complementedCustomFields.Add(ComplementCustomField(customField));
            }

            _log.Debug("Completed Complement of Custom Fields");
            return complementedCustomFields;
        }

        /// <summary>
        /// Only EmbeddedFile fields change. Each value is marked changed, its stored file is
        /// fetched by CustomValueId and written to FileBase64, and File is cleared, so the export
        /// carries the bytes only as Base64 text. CustomValueId.Value throws when the id is null,
        /// and ToBase64String throws when the fetched File is null.
        /// </summary>
        private CustomField ComplementCustomField(CustomField customField)
        {
            _log.Debug($"Start Complement of Custom Field, CustomFieldId={customField.CustomFieldId}");

            if (customField.ValueType.CustomFieldTypeId == CustomFieldType.EmbeddedFile)
            {
                foreach (var customValue in customField.CustomValues)
                {
                    customValue.FileChanged = true;

                    var customValueFile = CustomValueManager.GetCustomValueById(customValue.CustomValueId.Value);

                    customValue.FileBase64 = System.Convert.ToBase64String(customValueFile.File);
                    customValue.File = null;
                }
            }

            _log.Debug($"Completed Complement of Custom Field, CustomFieldId={customField.CustomFieldId}");

            return customField;
        }

        internal IEnumerable<CustomMetaData> ComplementCustomMetaDatas(List<CustomMetaData> customMetaDatas)
        {
            _log.Debug("Started Complement of Custom Metadata");
            List<CustomMetaData> complementedCustomMetaData = new List<CustomMetaData>();

            foreach (var customMetaData in customMetaDatas)
            {
                complementedCustomMetaData.Add(ComplementCustomMetaData(customMetaData));
            }

            _log.Debug("Completed Complement of Custom Metadata");
            return complementedCustomMetaData;
        }




        /// <summary>
        /// Attachment metadata gets the same file handling as embedded-file custom fields. Table
        /// metadata instead has its CustomValues replaced with the default table values loaded by
        /// CustomMetaDataId. Other data types pass through unchanged.
        /// </summary>
        private CustomMetaData ComplementCustomMetaData(CustomMetaData customMetaData)
        {
            _log.Debug($"Start Complement of Custom Field, CustomMetaDataId={customMetaData.CustomMetaDataId}");

            if (customMetaData.DataType == CustomMetaDataType.Attachment)
            {
                foreach (var customValue in customMetaData.CustomValues)
                {
                    customValue.FileChanged = true;

                    var customValueFile = CustomValueManager.GetCustomValueById(customValue.CustomValueId.Value);

                    customValue.FileBase64 = System.Convert.ToBase64String(customValueFile.File);
                    customValue.File = null;
                }
            }
            else if (customMetaData.DataType == CustomMetaDataType.Table)
            {
                customMetaData.CustomValues = CustomValueManager.GetDefaultTableValueByCustomMetaDataId(customMetaData.CustomMetaDataId.Value);
            }

            _log.Debug($"Completed Complement of Custom Field, CustomMetaDataId={customMetaData.CustomMetaDataId}");

            return customMetaData;
        }



        /// <summary>
        /// Generate Complemeted Log View for Export.
        /// </summary>
        /// <param name="logViews"></param>
        /// <returns></returns>
        public List<LogView> ComplementLogViews(List<LogView> logViews)
        {
            _log.Debug("Started Complement of Log Views");
            List<LogView> complementedLogViews = new List<LogView>();

            foreach (var logView in logViews)
            {
                complementedLogViews.Add(ComplementLogView(logView.MessageViewId.Value));
            }

            _log.Debug("Completed Complement of Log Views");
            return complementedLogViews;
        }


        /// <summary>
        /// Generate Complemented Log View for Export, with all potential relations included.
        /// </summary>
        /// <param name="logViewId"></param>
        /// <returns></returns>
        public LogView ComplementLogView(int logViewId)
        {
            _log.Debug($"Start Complement of Log View, MessageViewId={logViewId}");

            LogViewManager.InvalidateCache();

            var currentLogView = LogViewManager.GetById(logViewId);

            var listOfRoles = RoleManager.GetAllActiveByMessageViewId(logViewId).ToList();
            listOfRoles.ForEach(r => r.Users = new List<User>()); // Dont expose Users or Ids.

            currentLogView.Roles = listOfRoles;

            // Only the column setting that matches ShowCustomizedColumns is loaded. Default fills
            // CustomizedColumns, DisplayFieldConfiguration fills
            // CustomizedColumnsDisplayFieldConfiguration, and any other value leaves both as
            // GetById returned them.
            if (currentLogView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Default)
            {
                currentLogView.CustomizedColumns = DisplayFieldManager.GetByMessageViewId(logViewId);
            }
            else if (currentLogView.ShowCustomizedColumns == CustomizedColumsConfigurationType.DisplayFieldConfiguration)
            {
                currentLogView.CustomizedColumnsDisplayFieldConfiguration = DisplayFieldConfigurationManager.GetByMessageViewId(logViewId);
            }

            var listOfEndPoints = EndPointManager.GetAllActiveByMessageViewId(logViewId).ToList();

            var groupByFields = DisplayFieldManager.GetLogViewGroupBy(logViewId);

            currentLogView.GroupByFields = groupByFields;

            // Systems, message types, services, integrations and log agents are each filled from a
            // manager query keyed on the same view id.
            currentLogView.Systems = NewMethod(logViewId);
            currentLogView.MessageTypes = MessageTypeManager.GetAllActiveByMessageViewId(logViewId).ToList();
            currentLogView.Services = ServiceManager.GetAllActiveByMessageViewId(logViewId).ToList();
            currentLogView.Integrations = IntegrationManager.GetAllActiveByMessageViewId(logViewId).ToList();
            currentLogView.LogAgents = LogAgentManager.GetAllActiveByLogViewId(logViewId).ToList();

            _log.Debug($"Completed Complement of Log View, MessageViewId={logViewId}");

            return currentLogView;
        }

        /// <summary>
        /// Returns, as a new List, what SystemManager.GetAllActiveByMessageViewId gives for the
        /// view id.
        /// </summary>
        private List<GallerelSystem> NewMethod(int logViewId)
        {

            List<GallerelSystem> listOfSystemsInView;

            var manager = SystemManager;
            listOfSystemsInView = SystemManager.GetAllActiveByMessageViewId(logViewId).ToList();
            return listOfSystemsInView;
        }

        /// <summary>
        /// CollectAllIntegrations
        /// </summary>
        /// <param name="currentLogView"></param>
        /// <returns></returns>
        private List<Integration> CollectAllIntegrations(LogView currentLogView)
        {
            List<Integration> temp = new List<Integration>();

            if (currentLogView.Integrations != null && currentLogView.Integrations.Count > 0)
            {
                foreach (Integration tempInt in currentLogView.Integrations)
                {
                    temp.Add(tempInt);
                }
            }

            return temp;
        }

        /// <summary>
        /// These integrations have the file contents of their custom values cleared, not encoded as
        /// ComplementCustomFields does.
        /// </summary>
        internal IEnumerable<Integration> ComplementIntegrations(List<Integration> integrations)
        {
            _log.Debug("Started Complement of Integrations");
            List<Integration> complementedIntegrations = new List<Integration>();

            foreach (var integration in integrations)
            {
                complementedIntegrations.Add((Integration)CleanupCustomFieldInItem(integration));
            }

            _log.Debug("Completed Complement of Integrations");
            return complementedIntegrations;
        }

        /// <summary>
        /// Each service loses its Integrations and Contracts links and the file data in its custom
        /// values. The TransportContracts of its inbound and outbound relations are also cleared.
        /// The returned services are the input instances.
        /// </summary>
        internal IEnumerable<Service> ComplementServices(List<Service> services)
        {
            _log.Debug("Started Complement of Services");
            List<Service> complementedServices = new List<Service>();

            foreach (var service in services)
            {
                service.Integrations = null;
                service.Contracts = null;
                Service complementedService = (Service)CleanupCustomFieldInItem(service);

                complementedService = CleanupInboundOutboundService(complementedService);

                complementedServices.Add(complementedService);
            }

            _log.Debug("Completed Complement of Services");
            return complementedServices;
        }

        internal IEnumerable<Contract> ComplementContracts(List<Contract> contracts)
        {
            _log.Debug("Started Complement of Contracts");
            List<Contract> complementedContracts = new List<Contract>();

            foreach (var contract in contracts)
            {
                contract.Integrations = null;
                Contract complementedContract = (Contract)CleanupCustomFieldInItem(contract);
                complementedContracts.Add(complementedContract);
            }

            _log.Debug("Completed Complement of Contracts");

            return complementedContracts;
        }

        internal IEnumerable<MessageType> ComplementMessageTypes(List<MessageType> messageTypes)
        {
            _log.Debug("Started Complement of Message Types");
            List<MessageType> complementedMessageTypes = new List<MessageType>();

            foreach (var messageType in messageTypes)
            {
                // The item is added before Services is cleared. Cleanup returns the same instance,
                // so the listed message type also ends up with Services null.
                complementedMessageTypes.Add((MessageType)CleanupCustomFieldInItem(messageType));
                messageType.Services = null;
            }

            _log.Debug("Completed Complement of Message Types");
            return complementedMessageTypes;
        }

        internal IEnumerable<EndPoint> ComplementEndPoints(List<EndPoint> endPoints)
        {
            _log.Debug("Started Complement of End Points");
            List<EndPoint> complementedEndPoints = new List<EndPoint>();

            foreach (var endPoint in endPoints)
            {
                // The same applies here: the listed endpoint is this instance, so the Services and
                // LogAgent changes below show in the result.
                complementedEndPoints.Add((EndPoint)CleanupCustomFieldInItem(endPoint));
                endPoint.Services = null;

                if (endPoint.LogAgent != null)
                {
                    // A linked log agent is replaced by a full load of that agent by id, and a
                    // null LogAgentId throws.
                    endPoint.LogAgent = LogAgentManager.GetById(endPoint.LogAgent.LogAgentId.Value);
                }
            }

            _log.Debug("Completed Complement of End Points");
            return complementedEndPoints;
        }

        internal IEnumerable<GallerelSystem> ComplementSystems(List<GallerelSystem> systems)
        {
            _log.Debug("Started Complement of Systems");
            List<GallerelSystem> complementedSystems = new List<GallerelSystem>();

            foreach (var system in systems)
            {
                // The listed system is the same instance, so clearing Services and Contracts
                // afterwards still affects the returned item.
                complementedSystems.Add((GallerelSystem)CleanupCustomFieldInItem(system));
                system.Services = null;
                system.Contracts = null;
            }

            _log.Debug("Completed Complement of Systems");

            return complementedSystems;
        }

        /// <summary>
        /// Iterates both relation lists, so a null list throws. The relations stay in place, and
        /// only their TransportContracts are dropped.
        /// </summary>
        private Service CleanupInboundOutboundService(Service currentService)
        {
            foreach (var serviceInbound in currentService.ServiceRelationsInbound)
            {
                serviceInbound.TransportContracts = null;
            }

            foreach (var serviceOutbound in currentService.ServiceRelationsOutbound)
            {
                serviceOutbound.TransportContracts = null;
            }

            return currentService;
        }

        /// <summary>
        /// Takes the RepositoryItem interface so every item type can share it, and returns the same
        /// item for the caller to cast back. A null CustomFields or CustomValues collection throws
        /// in the foreach.
        /// </summary>
        private Gallerel.Model.Config.Interfaces.RepositoryItem CleanupCustomFieldInItem(Gallerel.Model.Config.Interfaces.RepositoryItem item)
        {
            foreach (var customField in item.CustomFields)
            {
                foreach (var customValue in customField.CustomValues)
                {
                    customValue.File = null;
                    customValue.FileBase64 = null;
                }
            }

            return item;
        }

        internal IEnumerable<LogAgent> ComplementLogAgents(List<LogAgent> logAgents)
        {
            _log.Debug("Started Complement of Log Agents");

            List<LogAgent> complementedLogAgents = new List<LogAgent>();

            foreach (var logAgent in logAgents)
            {
                // Agents that already carry LogStatusCodes are kept as given. The others are
                // replaced by a full load by LogAgentId, so the result can mix input instances
                // with newly loaded ones.
                if (logAgent.LogStatusCodes == null)
                {
                    complementedLogAgents.Add(LogAgentManager.GetById(logAgent.LogAgentId.Value));
                }
                else
                {
                    complementedLogAgents.Add(logAgent);
                }
            }

            _log.Debug("Completed Complement of Log Agents");
            return complementedLogAgents;
        }

        internal IEnumerable<Article> ComplementArticles(List<Article> articles)
        {
            foreach (var article in articles)
            {
                // Each article's Content is overwritten with the stored content loaded by
                // ArticleId. The input list itself is returned.
                article.Content = ArticleManager.GetById(article.ArticleId.Value).Content;
            }

            return articles;
        }

        internal IEnumerable<ArticleTag> ComplementArticleTag(List<ArticleTag> articleTags)
        {
            // Tags get no extra data and are returned as given.
            return articleTags;
        }
    }
}
