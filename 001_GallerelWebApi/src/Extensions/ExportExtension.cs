/*
 * Extension methods that ready configuration items for export. Each CompleteAndWarnForValuesNull
 * overload replaces null collections on an item with empty lists and logs a warning naming the
 * item. It then calls MoveFileValuesOnCustomValuesOnRepositoryItem to rework embedded-file values,
 * so that metadata files are carried only as Base64 and custom field files are dropped. The item
 * is changed in place and also returned, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.WebApi.Extensions
{
    internal static class ExportExtension
    {
        /// <summary>
        /// Shared logger for the null-collection warnings written by every overload.
        /// </summary>
        internal static readonly log4net.ILog log = log4net.LogManager.GetLogger("ExportExtension");

        /// <summary>
        /// Requires CustomFields, CustomMetaDatas and every CustomValues list to be non-null. The
        /// overloads below fill the two top-level lists before calling it, but the inner lists are
        /// not checked.
        /// </summary>
        private static void MoveFileValuesOnCustomValuesOnRepositoryItem(IRepositoryItem newRepositoryItem)
        {
            foreach (var field in newRepositoryItem.CustomFields)
            {
                // File content on custom fields is discarded completely: flag, Base64 and bytes
                // are all reset.
                if (field.ValueType.CustomFieldTypeId == CustomFieldType.EmbeddedFile)
                {
                    foreach (var value in field.CustomValues)
                    {
                        value.FileChanged = false;
                        value.FileBase64 = null;
                        value.File = null;
                    }
                }
            }

            // Custom metadata files are kept, but moved into FileBase64. Example: File = {1,2,3}
            // with FileBase64 null ends with FileBase64 "AQID", File null and FileChanged true.
            foreach (var customMetadata in newRepositoryItem.CustomMetaDatas)
            {
                if (customMetadata.DataType == CustomMetaDataType.EmbeddedFile)
                {
                    foreach (var value in customMetadata.CustomValues)
                    {
                        // Every embedded-file metadata value is marked changed, including one that
                        // already had FileBase64 set.
                        value.FileChanged = true;
                        // An existing FileBase64 takes precedence; File is only encoded when no
                        // Base64 text is present.
                        if (value.FileBase64 == null)
                        {
                            if (value.File == null)
                            {
                                // With neither Base64 text nor bytes, there is no content to
                                // export. The exception names the metadata and the value, and it
                                // stops processing of the whole item.
                                throw new Exception("The new Custom Metadata '" + customMetadata.Name + "' with file '" + value.Value + "' is corrupt");
                            }
                            else
                            {
                                value.FileBase64 = Convert.ToBase64String(value.File);
                            }
                        }
                        // Cleared on every path, so after this loop the content lives only in
                        // FileBase64.
                        value.File = null;
                    }
                }
            }
        }

        /// <summary>
        /// Integration variant: fills CustomMetaDatas and CustomFields, the two lists the file step
        /// iterates, and then strips the files.
        /// </summary>
        internal static Integration CompleteAndWarnForValuesNull(this Integration integration)
        {
            if (integration.CustomMetaDatas == null)
            {
                integration.CustomMetaDatas = new List<CustomMetaData>();
                log.Warn("CustomMetaDatas for Integration " + integration.Name + " was null");
            }
            if (integration.CustomFields == null)
            {
                integration.CustomFields = new List<CustomField>();
                log.Warn("CustomFields for Integration " + integration.Name + " was null");
            }
            // Must follow the null checks above, because the file step enumerates both lists
            // without guarding them.
            MoveFileValuesOnCustomValuesOnRepositoryItem(integration);
            return integration;
        }

        /// <summary>
        /// Service variant: besides the two custom lists, it also fills both service relation lists
        /// and TransportContracts. A separate warning is logged for each list that was null.
        /// </summary>
        internal static Service CompleteAndWarnForValuesNull(this Service service)
        {
            if (service.CustomMetaDatas == null)
            {
                service.CustomMetaDatas = new List<CustomMetaData>();
                log.Warn("CustomMetaDatas for Service " + service.Name + " was null");
            }
            if (service.CustomFields == null)
            {
                service.CustomFields = new List<CustomField>();
                log.Warn("CustomFields for Service " + service.Name + " was null");
            }
            if (service.ServiceRelationsInbound == null)
            {
                service.ServiceRelationsInbound = new List<Service>();
                log.Warn("ServiceRelationsInbound for Service " + service.Name + " was null");
            }
            if (service.ServiceRelationsOutbound == null)
            {
                service.ServiceRelationsOutbound = new List<Service>();
                log.Warn("ServiceRelationsOutbound for Service " + service.Name + " was null");
            }
            if (service.TransportContracts == null)
            {
                service.TransportContracts = new List<TransportContract>();
                log.Warn("TransportContracts for Service " + service.Name + " was null");
            }

            // Only the custom field and metadata lists are involved in the file step; relations
            // and transport contracts are just defaulted.
            MoveFileValuesOnCustomValuesOnRepositoryItem(service);

            return service;
        }

        /// <summary>
        /// Contract variant; same pattern as the integration one.
        /// </summary>
        internal static Contract CompleteAndWarnForValuesNull(this Contract contract)
        {
            if (contract.CustomMetaDatas == null)
            {
                contract.CustomMetaDatas = new List<CustomMetaData>();
                log.Warn("CustomMetaDatas for Contract " + contract.Name + " was null");
            }
            if (contract.CustomFields == null)
            {
                contract.CustomFields = new List<CustomField>();
                log.Warn("CustomFields for Contract " + contract.Name + " was null");
            }

            MoveFileValuesOnCustomValuesOnRepositoryItem(contract);

            return contract;
        }

        /// <summary>
        /// MessageType variant; same pattern as the integration one.
        /// </summary>
        internal static MessageType CompleteAndWarnForValuesNull(this MessageType messageType)
        {
            if (messageType.CustomMetaDatas == null)
            {
                messageType.CustomMetaDatas = new List<CustomMetaData>();
                log.Warn("CustomMetaDatas for Message Type " + messageType.Name + " was null");
            }
            if (messageType.CustomFields == null)
            {
                messageType.CustomFields = new List<CustomField>();
                log.Warn("CustomFields for Message Type " + messageType.Name + " was null");
            }

            MoveFileValuesOnCustomValuesOnRepositoryItem(messageType);

            return messageType;
        }

        /// <summary>
        /// EndPoint variant; same pattern as the integration one.
        /// </summary>
        internal static EndPoint CompleteAndWarnForValuesNull(this EndPoint endPoint)
        {
            if (endPoint.CustomMetaDatas == null)
            {
                endPoint.CustomMetaDatas = new List<CustomMetaData>();
                log.Warn("CustomMetaDatas for End Point " + endPoint.Name + " was null");
            }
            if (endPoint.CustomFields == null)
            {
                endPoint.CustomFields = new List<CustomField>();
                log.Warn("CustomFields for End Point " + endPoint.Name + " was null");
            }

            MoveFileValuesOnCustomValuesOnRepositoryItem(endPoint);

            return endPoint;
        }

        /// <summary>
        /// Fully qualified because this System type would otherwise clash with the root System
        /// namespace.
        /// </summary>
        internal static Gallerel.Model.Config.System CompleteAndWarnForValuesNull(this Gallerel.Model.Config.System system)
        {
            if (system.CustomMetaDatas == null)
            {
                system.CustomMetaDatas = new List<CustomMetaData>();
                log.Warn("CustomMetaDatas for System " + system.Name + " was null");
            }

            if (system.CustomFields == null)
            {
                system.CustomFields = new List<CustomField>();
                log.Warn("CustomFields for System " + system.Name + " was null");
            }

            MoveFileValuesOnCustomValuesOnRepositoryItem(system);

            return system;
        }
    }
}
