/*
 * Runs custom fields through loadable plugins that work out their values, for three kinds of
 * context: a flow event, a monitor view and a repository item. Each context has the same chain of
 * three methods. A list method visits every field. A per-field method passes on only fields whose
 * value type names a plugin GUID. A private ExtractFromPlugin loads the plugins, logs any that
 * failed to load, picks the matching one and replaces the field's values with what the plugin
 * returns. Model objects are mapped to the plugin library's contract types before the call, and
 * back again afterwards, by ConvertToContract and ConvertToModel overloads chosen by argument
 * type.
 */
using Gallerel.Model.Config;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace Gallerel.WebApi.Helper
{
    /// <summary>
    /// Holds no state except the shared logger, so its methods can be called from any request in
    /// any order; the many ConvertToContract overloads are told apart only by the type they extend.
    /// </summary>
    internal static class CustomFieldConvertModelContractHelper
    {
        /// <summary>
        /// The fields are changed in place through their references, so the returned list is the
        /// very instance passed in; null comes back as null and an empty list comes back untouched.
        /// </summary>
        internal static List<CustomField> ExtractCustomValuesFromPlugins(List<CustomField> customFields, Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            if (customFields != null && customFields.Count > 0)
            {
                // ForEach runs over a copied list and throws away each call's return value; this
                // works only because ExtractFromPlugin mutates and returns the same CustomField
                // object.
                customFields.ToList().ForEach(cf => ExtractCustomValuesFromPlugin(cf, flowEvent, auditManager, logAuditHelper));
            }

            return customFields;
        }

        /// <summary>
        /// Fields whose value type has no PluginGUID are returned as they are, so only
        /// plugin-backed fields reach the plugin loading below.
        /// </summary>
        internal static CustomField ExtractCustomValuesFromPlugin(this CustomField customField, Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            if (customField != null)
            {
                if (customField.ValueType.PluginGUID.HasValue) // CustomField - PLUGIN used
                {
                    customField = ExtractFromPlugin(customField, flowEvent, auditManager, logAuditHelper);
                }
            }

            return customField;
        }

        /// <summary>
        /// Flow-event variant: only plugins built on the log-view base or the full base are used
        /// here, and a field with no matching plugin is left with an empty value list.
        /// </summary>
        private static CustomField ExtractFromPlugin(CustomField customField, Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            // Anything thrown while loading, casting, converting or calling the plugin ends in the
            // catch below, and the field is returned.
            try
            {
                // Find plugin library used
                List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase> plugins = null;
                // Filled through the out parameter of the loader with the plugins that could not
                // be loaded, so they can be logged instead of stopping the lookup.
                List<IBSS.Libraries.Common.Assemblies.PluginLoadingError> notLoadedPluginInstances = null;

                // Impersonating the zero token makes the plugin directory read run under the
                // process's own identity rather than the request's identity, until the using block
                // disposes the context.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The plugin directory is scanned afresh for every plugin-backed field, so one
                    // list of three such fields means three scans of every *.dll there.
                    plugins = IBSS.Libraries.Common.Assemblies.Plugins.GetPluginsSafe<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase>(Gallerel.WebApi.ApiControllers.BaseApiController.GetAssemblyPluginDirectory, out notLoadedPluginInstances, "*.dll");
                }

                // Load failures are logged before the lookup, so a plugin that failed to load
                // still leaves a trace even though no match is found for it.
                LogNotLoadedPlugins(auditManager, logAuditHelper, notLoadedPluginInstances);

                // Compares the nullable GUIDs with lifted equality; if two loaded plugins share a
                // GUID, the first one the loader returned is used.
                var plugin = plugins.Where(p => p.PluginGUID == customField.ValueType.PluginGUID).FirstOrDefault();

                // BaseType is the direct parent only, so a plugin class that derives from one of
                // these bases through an extra class does not match; full plugins are accepted
                // here and in the other two contexts.
                if (plugin != null && (plugin.GetType().BaseType == typeof(IBSS.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginLogView)
                                       || plugin.GetType().BaseType == typeof(IBSS.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginFull)))
                {
                    // Collects the results for all stored values before the field is touched, so
                    // the field's list is replaced only once every plugin call has succeeded.
                    var customValues = new List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                    // Each stored value is sent on its own together with the same event, and may
                    // give zero or more values back; for example, stored values A and B giving
                    // three and zero results leave the field with three values, in plugin order.
                    foreach (var customValue in customField.CustomValues)
                    {
                        // The cast to the log-view interface relies on both accepted base classes
                        // implementing it; flowEvent is converted again on each pass of the loop.
                        customValues.AddRange(((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginLogView)plugin)
                            .ExtractCustomValues(customValue.ConvertToContract(), flowEvent.ConvertToContract(), customField.ValueType.Settings));
                    }

                    // The plugin results take the place of the stored values; each one gets the
                    // field's ValueType back, because the contract type does not carry it.
                    customField.CustomValues = customValues.ConvertToModel(customField);

                    return customField;

                }

                // No Custom Values could be delived.
                customField.CustomValues = new List<CustomValue>();


            }
            catch
            {
            }

            // Reached when no suitable plugin was found or after an exception; in the first case
            // CustomValues has just been set to an empty list.
            return customField;
        }

        /// <summary>
        /// Gives the folder of the running assembly, creating it first if it does not exist.
        /// </summary>
        private static string GetAssemblyDirectory
        {
            get
            {
                // CodeBase is a file URI; its path part is percent-encoded, so UnescapeDataString
                // turns, for example, "My%20Site" back into "My Site" before the directory name is
                // taken.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // The directory part of the assembly path.
                string path = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

                // The existence check and the folder creation run under the process identity, for
                // the same reason as the plugin loading above.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }

                return path;
            }
        }

       
        /// <summary>
        /// Maps one contract value to one model value and keeps their order; an empty input gives
        /// an empty list.
        /// </summary>
        private static List<CustomValue> ConvertToModel(this List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue> customValues, CustomField customField)
        {
            var returnValue = new List<CustomValue>();

            foreach (var customValue in customValues)
            {
                returnValue.Add(customValue.ConvertToModel(customField));
            }

            return returnValue;
        }

        /// <summary>
        /// Only Value, Description and WebSite go to the plugin; the value type and its settings
        /// are passed to the plugin as a separate argument instead.
        /// </summary>
        private static IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue ConvertToContract(this CustomValue customValue)
        {
            return new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue
            {
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite
            };
        }

        /// <summary>
        /// The returned values hold the field's own ValueType instance rather than a copy of it.
        /// </summary>
        private static CustomValue ConvertToModel(this IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue customValue, CustomField customField)
        {
            return new CustomValue
            {
                ValueType = customField.ValueType,
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite,
            };
        }

        /// <summary>
        /// A null event still gives an EventMessage object, with its members left at their
        /// defaults, so a plugin always receives an argument.
        /// </summary>
        private static IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.EventMessage ConvertToContract(this Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent)
        {
            var eventMessage = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.EventMessage();

            if (flowEvent != null)
            {
                // The flat event data and the search-field values go into separate members of the
                // message.
                eventMessage.Event = flowEvent.MapEventToContract();
                eventMessage.Context = flowEvent.Context;

                // Without search fields, SearchFieldValues keeps whatever default the contract
                // type gives it.
                if (flowEvent.EventDetailsSearchFields != null)
                {
                    eventMessage.SearchFieldValues = flowEvent.EventDetailsSearchFields.ConvertToContract();
                }
            }

            return eventMessage;
        }

        /// <summary>
        /// Copies the event one member at a time; any member added later to either type has to be
        /// added here by hand.
        /// </summary>
        private static IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Event MapEventToContract(this Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent)
        {
            var model = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Event();

            if (flowEvent != null)
            {
                model.EventId = flowEvent.EventId;
                // LogDateTime is a DateTimeOffset and is sent as UTC; for example, 12:00 at +02:00
                // becomes 10:00 UTC.
                model.LogDateTime = flowEvent.LogDateTime.UtcDateTime;
                model.SequenceNo = flowEvent.SequenceNo;

                model.AgentCategoryId = flowEvent.AgentCategoryId;
                model.EventNumber = flowEvent.EventNumber;
                // A missing message GUID is sent as Guid.Empty, because the contract member takes
                // a plain Guid.
                model.MessageGuid = flowEvent.MessageGuid == null ? Guid.Empty : flowEvent.MessageGuid.GetValueOrDefault();
                model.MessageTypeId = flowEvent.MessageTypeId;
                model.OriginalMessageTypeName = flowEvent.OriginalMessageTypeName;
                // The explicit cast to int? keeps a null Size as null.
                model.Size = (int?)flowEvent.Size;

                model.LogText = flowEvent.LogText;
                model.ProcessingState = flowEvent.ProcessingState;
                model.LogStatusId = flowEvent.LogStatusId;
                model.ReceiptStatusId = flowEvent.ReceiptStatusId;
                model.ServiceInstanceActivityId = flowEvent.ServiceInstanceActivityId;
                model.ServiceInstanceSequenceNo = flowEvent.ServiceInstanceSequenceNo;

                model.ProcessingMachineName = flowEvent.ProcessingMachineName;
                model.ProcessName = flowEvent.ProcessName;
                model.ProcessingModuleName = flowEvent.ProcessingModuleName;
                model.ProcessingModuleType = flowEvent.ProcessingModuleType;
                model.ProcessingTime = flowEvent.ProcessingTime;
                model.ApplicationInterchangeId = flowEvent.ApplicationInterchangeId;
                // A missing local interchange GUID is also sent as Guid.Empty.
                model.LocalInterchangeId = flowEvent.LocalInterchangeId == null ? Guid.Empty : flowEvent.LocalInterchangeId.GetValueOrDefault();
                model.EndpointUri = flowEvent.EndpointUri;
                model.EndpointName = flowEvent.EndpointName;
                model.EndpointDirection = flowEvent.EndpointDirection;
                model.EndpointId = flowEvent.EndpointId;
            }

            return model;
        }

        /// <summary>
        /// Flattens the event's search fields into one entry per value; for example, a field
        /// "Order" with values 7 and 9 gives two entries, both carrying the name "Order" and the
        /// field's SearchFieldId.
        /// </summary>
        private static IList<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue> ConvertToContract(this List<Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchField> eventDetailsSearchFields)
        {
            var returnValue = new List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue>();

            if (eventDetailsSearchFields != null)
            {
                foreach (var eventDetailsSearchField in eventDetailsSearchFields)
                {
                    // A search field with no values adds nothing to the result.
                    foreach (var eventDetailsSearchFieldValue in eventDetailsSearchField.SearchFieldValues)
                    {
                        var searchFieldValue = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.SearchFieldValue
                        {
                            Name = eventDetailsSearchField.Name,
                            SearchFieldId = eventDetailsSearchField.SearchFieldId,
                            Value = eventDetailsSearchFieldValue.Value,
                            SearchFieldValueId = eventDetailsSearchFieldValue.SearchFieldValueId,
                        };

                        returnValue.Add(searchFieldValue);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Monitor-view version of the list method; Any() and Count &gt; 0 give the same test here.
        /// </summary>
        internal static List<CustomField> ExtractCustomValuesFromPlugins(List<CustomField> customFields, Gallerel.Model.Config.MonitorView monitorView, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            if (customFields != null && customFields.Any())
            {
                customFields.ToList().ForEach(cf => ExtractCustomValuesFromPlugin(cf, monitorView, auditManager, logAuditHelper));
            }

            return customFields;
        }

        /// <summary>
        /// Like the flow-event version, only fields with a PluginGUID go on to the plugin.
        /// </summary>
        internal static CustomField ExtractCustomValuesFromPlugin(this CustomField customField, Gallerel.Model.Config.MonitorView monitorView, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            if (customField != null)
            {
                if (customField.ValueType.PluginGUID.HasValue) // CustomField - PLUGIN used
                {
                    customField = ExtractFromPlugin(customField, monitorView, auditManager, logAuditHelper);
                }
            }

            return customField;
        }

        /// <summary>
        /// Monitor-view variant: it takes the monitor-view base or the full base, and when no
        /// plugin matches it leaves the field's stored values unchanged instead of emptying them.
        /// </summary>
        private static CustomField ExtractFromPlugin(CustomField customField, Gallerel.Model.Config.MonitorView monitorView, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            try
            {
                // Find plugin library used
                List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase> plugins = null;
                List<IBSS.Libraries.Common.Assemblies.PluginLoadingError> notLoadedPluginInstances = null;

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    plugins = IBSS.Libraries.Common.Assemblies.Plugins.GetPluginsSafe<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase>(Gallerel.WebApi.ApiControllers.BaseApiController.GetAssemblyPluginDirectory, out notLoadedPluginInstances, "*.dll");
                }

                LogNotLoadedPlugins(auditManager, logAuditHelper, notLoadedPluginInstances);

                var plugin = plugins.Where(p => p.PluginGUID == customField.ValueType.PluginGUID).FirstOrDefault();

                // The same direct-base-type test as in the flow-event variant, so the monitor-view
                // interface cast below relies on these two bases implementing it.
                if (plugin != null && (plugin.GetType().BaseType == typeof(IBSS.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginMonitorView) || plugin.GetType().BaseType == typeof(IBSS.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginFull)))
                {
                    var customValues = new List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                    foreach (var customValue in customField.CustomValues)
                    {
                        // The monitor view is converted again for each stored value, together with
                        // its integrations and status code.
                        customValues.AddRange(((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginMonitorView)plugin).ExtractCustomValues(customValue.ConvertToContract(), monitorView.ConvertToContract(), customField.ValueType.Settings));
                    }

                    customField.CustomValues = customValues.ConvertToModel(customField);
                }
            }
            catch
            {
            }

            return customField;
        }

        /// <summary>
        /// MessageViewId must have a value, or .Value throws and the caller's catch returns the
        /// field without plugin values.
        /// </summary>
        private static IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView ConvertToContract(this Gallerel.Model.Config.MonitorView monitorView)
        {
            var model = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorView();

            if (monitorView != null)
            {
                model.MessageViewId = monitorView.MessageViewId.Value;
                model.Name = monitorView.Name;
                model.Description = monitorView.Description;
                model.WebSite = monitorView.WebSite;
                // The nullable status is turned into a number-and-name pair so that plugins do not
                // need this model's enum.
                model.StatusCode = CreateLightMonitorStatusCode(monitorView.StatusCode);

                if (monitorView.Integrations != null)
                {
                    // If Integrations is null, the contract keeps its own default for that member.
                    model.Integrations = monitorView.Integrations.ConvertToContract();
                }
            }

            return model;
        }

        /// <summary>
        /// Builds the pair from the enum's numeric value and its member name; a null status is
        /// reported as NoOutboundErrors, so plugins never see a missing status.
        /// </summary>
        internal static IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode CreateLightMonitorStatusCode(MonitorStatusCode? statusCode)
        {
            var lightMonitorStatus = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.MonitorStatusCode();

            if (statusCode != null)
            {
                lightMonitorStatus.StatusCode = (int)statusCode;
                // Enum.GetName returns null for a number that names no member, so Name can be null
                // even when StatusCode is set.
                lightMonitorStatus.Name = Enum.GetName(typeof(MonitorStatusCode), statusCode);
            }
            else
            {
                lightMonitorStatus.StatusCode = (int)MonitorStatusCode.NoOutboundErrors;
                lightMonitorStatus.Name = Enum.GetName(typeof(MonitorStatusCode), MonitorStatusCode.NoOutboundErrors);
            }

            return lightMonitorStatus;
        }

        /// <summary>
        /// Every integration must have an IntegrationId, since .Value throws on a null one; the
        /// order of the input list is kept.
        /// </summary>
        private static List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration> ConvertToContract(this IList<Integration> integrations)
        {
            var returnValue = new List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration>();

            foreach (var integration in integrations)
            {
                var i = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration
                {
                    IntegrationId = integration.IntegrationId.Value,
                    Name = integration.Name,
                    Description = integration.Description,
                    WebSite = integration.WebSite,
                };

                returnValue.Add(i);
            }

            return returnValue;
        }

        /// <summary>
        /// Repository-item version of the list method; the item can be any of the config types that
        /// ConvertToContract knows.
        /// </summary>
        internal static List<Gallerel.Model.Config.CustomField> ExtractCustomValuesFromPlugins(List<CustomField> customFields, Gallerel.Model.Config.Interfaces.IRepositoryItem repositoryItem, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            if (customFields != null && customFields.Any())
            {
                customFields.ToList().ForEach(cf => ExtractCustomValuesFromPlugin(cf, repositoryItem, auditManager, logAuditHelper));
            }

            return customFields;
        }

        /// <summary>
        /// Fields without a PluginGUID pass through untouched, as in the other two contexts.
        /// </summary>
        internal static Gallerel.Model.Config.CustomField ExtractCustomValuesFromPlugin(this Gallerel.Model.Config.CustomField customField, Gallerel.Model.Config.Interfaces.IRepositoryItem repositoryItem, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            if (customField != null)
            {
                if (customField.ValueType.PluginGUID.HasValue) // CustomField - PLUGIN used
                {
                    customField = ExtractFromPlugin(customField, repositoryItem, auditManager, logAuditHelper);
                }
            }

            return customField;
        }

        /// <summary>
        /// Repository variant: it takes the repository base or the full base, and a field with no
        /// matching plugin keeps its stored values.
        /// </summary>
        private static Gallerel.Model.Config.CustomField ExtractFromPlugin(Gallerel.Model.Config.CustomField customField, Gallerel.Model.Config.Interfaces.IRepositoryItem repositoryItem, IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper)
        {
            try
            {
                // Find plugin library used
                List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase> plugins = null;
                List<IBSS.Libraries.Common.Assemblies.PluginLoadingError> notLoadedPluginInstances = null;

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    plugins = IBSS.Libraries.Common.Assemblies.Plugins.GetPluginsSafe<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginBase>(Gallerel.WebApi.ApiControllers.BaseApiController.GetAssemblyPluginDirectory, out notLoadedPluginInstances, "*.dll");
                }

                LogNotLoadedPlugins(auditManager, logAuditHelper, notLoadedPluginInstances);

                var plugin = plugins.Where(p => p.PluginGUID == customField.ValueType.PluginGUID).FirstOrDefault();

                // Same exact-parent test as the other variants; the cast below to the repository
                // interface relies on both bases implementing it.
                if (plugin != null && (plugin.GetType().BaseType == typeof(IBSS.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginRepository)
                                       || plugin.GetType().BaseType == typeof(IBSS.Libraries.Plugins.Core.CustomFieldPlugin.CustomFieldPluginFull)))
                {
                    var customValues = new List<IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.CustomValue>();

                    foreach (var customValue in customField.CustomValues)
                    {
                        // The repository item is converted once for each stored value and passed
                        // along with that value and the field's settings.
                        customValues.AddRange(((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.ICustomFieldPluginRepository)plugin)
                            .ExtractCustomValues(customValue.ConvertToContract(), repositoryItem.ConvertToContract(), customField.ValueType.Settings));
                    }

                    // As in the other contexts, results from all stored values are joined in order
                    // and take the place of the old list.
                    customField.CustomValues = customValues.ConvertToModel(customField);
                }


            }
            catch
            {
            }

            return customField;
        }

        /// <summary>
        /// Picks the contract type by the item's exact runtime type among five config types, copies
        /// that type's own id from its nullable value, then copies the members the types share.
        /// </summary>
        private static IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.IRepositoryItem ConvertToContract(this Gallerel.Model.Config.Interfaces.IRepositoryItem repositoryItem)
        {
            IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Interfaces.IRepositoryItem model = null;

            if (repositoryItem.GetType() == typeof(Gallerel.Model.Config.Integration))
            {
                model = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration();
                ((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Integration)model).IntegrationId = ((Gallerel.Model.Config.Integration)repositoryItem).IntegrationId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Model.Config.Service))
            {
                model = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Service();
                ((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.Service)model).ServiceId = ((Gallerel.Model.Config.Service)repositoryItem).ServiceId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Model.Config.MessageType))
            {
                model = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.MessageType();
                ((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.MessageType)model).MessageTypeId = ((Gallerel.Model.Config.MessageType)repositoryItem).MessageTypeId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Model.Config.EndPoint))
            {
                model = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.EndPoint();
                ((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.EndPoint)model).EndPointId = ((Gallerel.Model.Config.EndPoint)repositoryItem).EndPointId.Value;
            }
            else if (repositoryItem.GetType() == typeof(Gallerel.Model.Config.System))
            {
                model = new IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.System();
                ((IBSS.Libraries.Plugins.Core.CustomFieldPlugin.Models.System)model).SystemId = ((Gallerel.Model.Config.System)repositoryItem).SystemId.Value;
            }

            // These shared members come from the interface, so they are set the same way whichever
            // branch above made the model.
            model.Name = repositoryItem.Name;
            model.Description = repositoryItem.Description;
            model.WebSite = repositoryItem.WebSite;
            model.ArtifactRenaming = repositoryItem.ArtifactRenaming;

            return model;
        }

        /// <summary>
        /// Logs each failed plugin file once: the first error for a file name is processed and
        /// later errors with the same file name are skipped. Each processed error writes a fatal
        /// log entry and saves a failed audit entry at the always-logged level.
        /// </summary>
        private static void LogNotLoadedPlugins(IBSS.Libraries.Core.LogAuditManager auditManager, IBSS.Libraries.Utils.Helpers.LogAuditHelper logAuditHelper, List<IBSS.Libraries.Common.Assemblies.PluginLoadingError> notLoadedPluginInstances)
        {
            if (notLoadedPluginInstances != null)
            {
                HashSet<string> pluginsAlreadyProcessed = new HashSet<string>();

                foreach (var error in notLoadedPluginInstances)
                {
                    // HashSet.Add returns false for a file name already seen, which is how repeats
                    // are skipped.
                    if (pluginsAlreadyProcessed.Add(error.Filename))
                    {
                        List<string> loaderErrorMessages = new List<string>();
                        string message;

                        // Only an exception whose exact type is ReflectionTypeLoadException is
                        // opened up into its loader exceptions; any other error is reported with
                        // its own message alone.
                        if (error.Exception.GetType() == typeof(System.Reflection.ReflectionTypeLoadException))
                        {
                            foreach (var loaderEx in ((ReflectionTypeLoadException)error.Exception).LoaderExceptions)
                            {
                                var entryMessage = loaderEx.Message ?? "";

                                // Each distinct loader message is kept once for the summary, while
                                // each loader exception is still logged on its own below; two
                                // exceptions that both say M give two error entries and "Detailed
                                // Error: M".
                                if (!loaderErrorMessages.Contains(entryMessage))
                                    loaderErrorMessages.Add(entryMessage);

                                log.Error(string.Format("{0} {1}", logAuditHelper.CorrelationId, entryMessage), error.Exception);
                            }
                        }

                        // Aggregate without a seed throws on an empty sequence, so the detailed
                        // form is built only when at least one loader message was collected.
                        if (loaderErrorMessages.Count > 0)
                        {
                            message = "Could not load Custom Field plugin \"" + error.Instance +
                                                  "\" from file \"" + error.Filename + "\"! Error: " + error.Exception.Message +
                                                  ", Detailed Error: " + loaderErrorMessages.Aggregate((current, next) => current + ", " + next);
                        }
                        else
                        {

                            message = "Could not load Custom Field plugin \"" + error.Instance +
                                                  "\" from file \"" + error.Filename + "\"! Error: " + error.Exception.Message;
                        }

                        // The correlation id goes in front so that this entry can be matched with
                        // the request's other log lines.
                        log.Fatal(string.Format("{0} {1}", logAuditHelper.CorrelationId, message), error.Exception);

                        auditManager.Save(logAuditHelper.CreateLog(message, Gallerel.Model.Log.LogAuditStatus.Failed, Gallerel.Model.Log.LogAuditLevel.LogAlwaysLevel));
                    }
                }
            }
        }

        /// <summary>
        /// A single named log4net logger for the whole class, used for both the per-loader error
        /// entries and the summary fatal entries.
        /// </summary>
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger("CustomFieldConvertModelContractHelper");

    }
}
