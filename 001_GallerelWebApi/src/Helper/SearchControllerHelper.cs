/*
 * Loads configuration items for a message or log view: integrations, systems, services, end
 * points, message types and log agents. Seven managers are built from one connection string and
 * user name. The async loaders read the caller's Windows identity, run a manager query on a
 * thread-pool task while impersonating that identity, and return a finished list. The ForView
 * methods choose which items a view gets and, for each one, reuse the matching object from a
 * supplied renaming list or fetch it by id from the manager.
 */
using IBSS.Libraries.Core;
using Gallerel.Model.Config;
using LogAgent = Gallerel.Model.Config.LogAgent;
using MessageType = Gallerel.Model.Config.MessageType;
using Service = Gallerel.Model.Config.Service;
using MessageTypeComparer = Gallerel.Model.Config.MessageTypeComparer;
using SystemComparer = Gallerel.Model.Config.SystemComparer;
using IntegrationComparer = Gallerel.Model.Config.IntegrationComparer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Data;
using System.Threading.Tasks;
using System.Security.Principal;
using System.Web;
using System.Net.Http;

namespace Gallerel.WebApi.Helper
{
    /// <summary>
    /// Each method uses only the manager for its own category, and the instance keeps no other
    /// state between calls.
    /// </summary>
    internal class SearchControllerHelper
    {
        /// <summary>
        /// Every manager below is created in the constructor with the same connection string and
        /// user name.
        /// </summary>
        internal IBSS.Libraries.Core.MessageManager messageManager;
        internal IBSS.Libraries.Core.IntegrationManager integrationManager;
        internal IBSS.Libraries.Core.SystemManager systemManager;
        internal IBSS.Libraries.Core.ServiceManager serviceManager;
        internal IBSS.Libraries.Core.EndPointManager endPointManager;
        internal IBSS.Libraries.Core.MessageTypeManager messageTypeManager;
        internal IBSS.Libraries.Core.LogAgentManager logAgentManager;

        /// <summary>
        /// Both arguments go unchanged to each manager constructor; nothing here checks them.
        /// </summary>
        internal SearchControllerHelper(string ImConfigConnection, string currentUserName)
        {
            messageManager = new IBSS.Libraries.Core.MessageManager(ImConfigConnection, currentUserName);
            integrationManager = new IBSS.Libraries.Core.IntegrationManager(ImConfigConnection, currentUserName);
            systemManager = new IBSS.Libraries.Core.SystemManager(ImConfigConnection, currentUserName);
            serviceManager = new IBSS.Libraries.Core.ServiceManager(ImConfigConnection, currentUserName);
            endPointManager = new IBSS.Libraries.Core.EndPointManager(ImConfigConnection, currentUserName);
            messageTypeManager = new IBSS.Libraries.Core.MessageTypeManager(ImConfigConnection, currentUserName);
            logAgentManager = new IBSS.Libraries.Core.LogAgentManager(ImConfigConnection, currentUserName);
        }

        /// <summary>
        /// The identity is read here, on the calling thread, because code on the thread-pool thread
        /// that runs the query would otherwise see that thread's own identity.
        /// </summary>
        internal async Task<List<Integration>> GetAllIntegrationsActiveByMessageViewIdAsync(int logViewId)
        {
            // get all desired Integration
            WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();
            List<Integration> integrations = await Task<List<Integration>>.Factory.StartNew(() =>
            {
                // The task disposes the captured identity after the query, so each call must
                // capture its own. Disposing the impersonation context sets the pool thread back
                // to its own identity before the thread is reused.
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    // ToList enumerates the whole result inside the impersonation scope, so any
                    // deferred query work also runs as the captured user.
                    return integrationManager.GetAllActiveByMessageViewId(logViewId).ToList();
                }
            });
            return integrations;
        }

        /// <summary>
        /// Same capture, impersonate and materialize pattern as the integration loader, using the
        /// system manager.
        /// </summary>
        internal async Task<List<Gallerel.Model.Config.System>> GetAllSystemsActiveByMessageViewIdAsync(int logViewId)
        {
            // get all desired Systems
            WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();
            List<Gallerel.Model.Config.System> systems = await Task<List<Gallerel.Model.Config.System>>.Factory.StartNew(() =>
            {
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    return systemManager.GetAllActiveByMessageViewId(logViewId).ToList();
                }
            });
            return systems;
        }

        /// <summary>
        /// Same pattern, using the service manager.
        /// </summary>
        internal async Task<List<Gallerel.Model.Config.Service>> GetAllServicesActiveByMessageViewIdAsync(int logViewId)
        {
            // get all desired Services
            WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();
            List<Service> services = await Task<List<Service>>.Factory.StartNew(() =>
            {
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    return serviceManager.GetAllActiveByMessageViewId(logViewId).ToList();
                }
            });
            return services;
        }

        /// <summary>
        /// Same pattern, using the end point manager.
        /// </summary>
        internal async Task<List<Gallerel.Model.Config.EndPoint>> GetAllActiveEndPointsByMessageViewIdAsync(int logViewId)
        {
            WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();
            List<EndPoint> endPoints = await Task<List<EndPoint>>.Factory.StartNew(() =>
            {
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    return endPointManager.GetAllActiveByMessageViewId(logViewId).ToList();
                }
            });
            return endPoints;
        }

        /// <summary>
        /// Same pattern, using the message type manager.
        /// </summary>
        internal async Task<List<Gallerel.Model.Config.MessageType>> GetAllActiveMessageTypesByMessageViewIdAsync(int logViewId)
        {
            WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();
            List<MessageType> messageTypes = await Task<List<MessageType>>.Factory.StartNew(() =>
            {
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    return messageTypeManager.GetAllActiveByMessageViewId(logViewId).ToList();
                }
            });
            return messageTypes;
        }

        /// <summary>
        /// Same pattern, but the log agent manager is queried by log view id and its results are
        /// cast to LogAgent.
        /// </summary>
        internal async Task<List<Gallerel.Model.Config.LogAgent>> GetAllLogAgentsActiveByMessageViewIdAsync(int logViewId)
        {
            WindowsIdentity impersonatedUser = WindowsIdentity.GetCurrent();
            List<LogAgent> logAgents = await Task<List<LogAgent>>.Factory.StartNew(() =>
            {
                using (impersonatedUser)
                using (impersonatedUser.Impersonate())
                {
                    // Cast throws InvalidCastException if any returned item is not a LogAgent, and
                    // that exception surfaces when the task is awaited.
                    return logAgentManager.GetAllActiveByLogViewId(logViewId).Cast<LogAgent>().ToList();
                }
            });
            return logAgents;
        }

        /// <summary>
        /// Picks the source list and resolves each entry to a full object. For example, with a
        /// source of ids 1, 2, 3 and a renaming list of ids 5, 3, 2, the result is the renaming
        /// list's 3 and 2, followed by end point 1 fetched by id.
        /// </summary>
        internal List<Gallerel.Model.Config.EndPoint> GetEndPointsForView(List<Gallerel.Model.Config.EndPoint> endPoints, Gallerel.Model.Config.LogView logView, bool loadEndPoints, List<Gallerel.Model.Config.EndPoint> artifactRenamingEndPoints)
        {
            List<EndPoint> loadedEndPoints = new List<EndPoint>();

            // The view's own end points are used when the view hides end points or when loading is
            // forced. Otherwise the caller's list is used, and if that list is null the result is
            // empty.
            if (!logView.ShowEndPoints || loadEndPoints)
            {
                var endPointComparer = new EndPointComparer();
                // Intersect yields distinct items from the renaming list, in that list's order,
                // that match a source item under the comparer. The renaming list must not be null
                // here.
                loadedEndPoints = artifactRenamingEndPoints.Intersect(logView.EndPoints, endPointComparer).ToList();
                // Except yields distinct source items that have no match in the renaming list.
                // Duplicates under the comparer collapse to one item.
                var notLoadedEndPoints = logView.EndPoints.Except(artifactRenamingEndPoints, endPointComparer).ToList();
                if (notLoadedEndPoints != null && notLoadedEndPoints.Count > 0)
                {
                    // Each missing item costs one GetById call. These calls run on the calling
                    // thread, without the impersonation that the async loaders use.
                    notLoadedEndPoints = notLoadedEndPoints.Select(s => endPointManager.GetById((int)s.EndPointId)).ToList();
                    loadedEndPoints.AddRange(notLoadedEndPoints);
                }
            }
            else if (endPoints != null)
            {
                // Reached only when the view shows end points and loading is not forced. The logic
                // is the same as above, but the caller's list is the source.
                var endPointComparer = new EndPointComparer();
                loadedEndPoints = artifactRenamingEndPoints.Intersect(endPoints, endPointComparer).ToList();
                var notLoadedEndPoints = endPoints.Except(artifactRenamingEndPoints, endPointComparer).ToList();
                if (notLoadedEndPoints != null && notLoadedEndPoints.Count > 0)
                {
                    notLoadedEndPoints = notLoadedEndPoints.Select(s => endPointManager.GetById((int)s.EndPointId)).ToList();
                    loadedEndPoints.AddRange(notLoadedEndPoints);
                }
            }
            // Renamed matches come first, followed by the fetched items. The list is empty if
            // neither branch ran.
            return loadedEndPoints;
        }

        /// <summary>
        /// Same selection as the end point method: the view's message types when the view hides
        /// them or loading is forced, otherwise the caller's non-null list.
        /// </summary>
        internal List<Gallerel.Model.Config.MessageType> GetMessageTypesForView(List<Gallerel.Model.Config.MessageType> messageTypes, Gallerel.Model.Config.LogView logView, bool loadMessageTypes, List<Gallerel.Model.Config.MessageType> artifactRenamingMessageTypes)
        {
            List<MessageType> loadedMessageTypes = new List<MessageType>();

            if (!logView.ShowMessageTypes || loadMessageTypes)
            {
                var messageTypeComparer = new MessageTypeComparer();
                // Matches are taken from the renaming list, in its order and without duplicates
                // under the comparer.
                loadedMessageTypes = artifactRenamingMessageTypes.Intersect(logView.MessageTypes, messageTypeComparer).ToList();
                var notLoadedMessageTypes = logView.MessageTypes.Except(artifactRenamingMessageTypes, messageTypeComparer).ToList();
                if (notLoadedMessageTypes != null && notLoadedMessageTypes.Count > 0)
                {
                    // Items without a renamed counterpart are fetched one by one by MessageTypeId.
                    notLoadedMessageTypes = notLoadedMessageTypes.Select(s => messageTypeManager.GetById((int)s.MessageTypeId)).ToList();
                    loadedMessageTypes.AddRange(notLoadedMessageTypes);
                }
            }
            else if (messageTypes != null)
            {
                // The caller's list is the source only when the view shows message types and
                // loading is not forced.
                var messageTypeComparer = new MessageTypeComparer();
                loadedMessageTypes = artifactRenamingMessageTypes.Intersect(messageTypes, messageTypeComparer).ToList();
                var notLoadedMessageTypes = messageTypes.Except(artifactRenamingMessageTypes, messageTypeComparer).ToList();
                if (notLoadedMessageTypes != null && notLoadedMessageTypes.Count > 0)
                {
                    notLoadedMessageTypes = notLoadedMessageTypes.Select(s => messageTypeManager.GetById((int)s.MessageTypeId)).ToList();
                    loadedMessageTypes.AddRange(notLoadedMessageTypes);
                }
            }
            // Renamed items come before fetched ones. The list is empty when the caller's list is
            // null in the second case.
            return loadedMessageTypes;
        }

        /// <summary>
        /// Same selection rule for services. Matching uses Service_Id_Comparer, and Intersect and
        /// Except are typed to Service explicitly.
        /// </summary>
        internal List<Gallerel.Model.Config.Service> GetServicesForView(List<Gallerel.Model.Config.Service> services, Gallerel.Model.Config.LogView logView, bool loadServices, List<Gallerel.Model.Config.Service> artifactRenamingServices)
        {
            List<Service> loadedServices = new List<Service>();

            if (!logView.ShowServices || loadServices)
            {
                var serviceComparer = new Gallerel.Model.Config.Comparers.Service_Id_Comparer();
                loadedServices = artifactRenamingServices.Intersect<Service>(logView.Services, serviceComparer).ToList();
                // Services in the source with no match in the renaming list are fetched below, one
                // GetById call each.
                var notLoadedServices = logView.Services.Except<Service>(artifactRenamingServices, serviceComparer).ToList();
                if (notLoadedServices != null && notLoadedServices.Count > 0)
                {
                    // ServiceId is cast to int before the lookup.
                    notLoadedServices = notLoadedServices.Select(s => serviceManager.GetById((int)s.ServiceId)).ToList();
                    loadedServices.AddRange(notLoadedServices);
                }
            }
            else if (services != null)
            {
                // Used only when the view shows services and loading is not forced. A null caller
                // list gives an empty result.
                var serviceComparer = new Gallerel.Model.Config.Comparers.Service_Id_Comparer();
                loadedServices = artifactRenamingServices.Intersect<Service>(services, serviceComparer).ToList();
                var notLoadedServices = services.Except<Service>(artifactRenamingServices, serviceComparer).ToList();
                if (notLoadedServices != null && notLoadedServices.Count > 0)
                {
                    notLoadedServices = notLoadedServices.Select(s => serviceManager.GetById((int)s.ServiceId)).ToList();
                    loadedServices.AddRange(notLoadedServices);
                }
            }
            // Order: renamed matches first, then fetched services.
            return loadedServices;
        }

        /// <summary>
        /// Same selection rule for systems, matched with SystemComparer.
        /// </summary>
        internal List<Gallerel.Model.Config.System> GetSystemsForView(List<Gallerel.Model.Config.System> systems, Gallerel.Model.Config.LogView logView, bool loadSystems, List<Gallerel.Model.Config.System> artifactRenamingSystems)
        {
            List<Gallerel.Model.Config.System> loadedSystems = new List<Gallerel.Model.Config.System>();

            if (!logView.ShowSystems || loadSystems)
            {
                var systemComparer = new Gallerel.Model.Config.SystemComparer();
                // Matches come from the renaming list, in its order.
                loadedSystems = artifactRenamingSystems.Intersect(logView.Systems, systemComparer).ToList();
                var notLoadedSystems = logView.Systems.Except(artifactRenamingSystems, systemComparer).ToList();
                if (notLoadedSystems != null && notLoadedSystems.Count > 0)
                {
                    // Each unmatched system is fetched one by one by SystemId.
                    notLoadedSystems = notLoadedSystems.Select(s => systemManager.GetById((int)s.SystemId)).ToList();
                    loadedSystems.AddRange(notLoadedSystems);
                }
            }
            else if (systems != null)
            {
                // Used only when the view shows systems and loading is not forced. A null caller
                // list gives an empty result.
                var systemComparer = new Gallerel.Model.Config.SystemComparer();
                loadedSystems = artifactRenamingSystems.Intersect(systems, systemComparer).ToList();
                var notLoadedSystems = systems.Except(artifactRenamingSystems, systemComparer).ToList();
                if (notLoadedSystems != null && notLoadedSystems.Count > 0)
                {
                    notLoadedSystems = notLoadedSystems.Select(s => systemManager.GetById((int)s.SystemId)).ToList();
                    loadedSystems.AddRange(notLoadedSystems);
                }
            }
            // Order: renamed matches first, then fetched systems.
            return loadedSystems;
        }

        /// <summary>
        /// Same selection rule for integrations. The view's integrations are read through the
        /// MessageView interface rather than the LogView type.
        /// </summary>
        internal List<Gallerel.Model.Config.Integration> GetIntegrationsForView(List<Gallerel.Model.Config.Integration> integrations, Gallerel.Model.Config.LogView logView, bool loadIntegrations, List<Gallerel.Model.Config.Integration> artifactRenamingIntegrations)
        {
            List<Gallerel.Model.Config.Integration> loadedIntegrations = new List<Gallerel.Model.Config.Integration>();

            if (!logView.ShowIntegrations || loadIntegrations)
            {
                var integrationComparer = new Gallerel.Model.Config.IntegrationComparer();
                // This cast throws InvalidCastException when the log view does not implement
                // MessageView, but only on this branch.
                var messageView = (Gallerel.Model.Config.Interfaces.MessageView)logView;
                // Matches come from the renaming list, in its order and without duplicates under
                // IntegrationComparer.
                loadedIntegrations = artifactRenamingIntegrations.Intersect(messageView.Integrations, integrationComparer).ToList();
                var notLoadedIntegrations = messageView.Integrations.Except(artifactRenamingIntegrations, integrationComparer).ToList();
                if (notLoadedIntegrations != null && notLoadedIntegrations.Count > 0)
                {
                    // Each unmatched integration is fetched by id. The second GetById argument is
                    // always false in this class.
                    notLoadedIntegrations = notLoadedIntegrations.Select(s => integrationManager.GetById((int)s.IntegrationId, false)).ToList();
                    loadedIntegrations.AddRange(notLoadedIntegrations);
                }
            }
            else if (integrations != null)
            {
                // Used only when the view shows integrations and loading is not forced. A null
                // caller list gives an empty result.
                var integrationComparer = new Gallerel.Model.Config.IntegrationComparer();
                loadedIntegrations = artifactRenamingIntegrations.Intersect(integrations, integrationComparer).ToList();
                var notLoadedIntegrations = integrations.Except(artifactRenamingIntegrations, integrationComparer).ToList();
                if (notLoadedIntegrations != null && notLoadedIntegrations.Count > 0)
                {
                    notLoadedIntegrations = notLoadedIntegrations.Select(s => integrationManager.GetById((int)s.IntegrationId, false)).ToList();
                    loadedIntegrations.AddRange(notLoadedIntegrations);
                }
            }
            // Order: renamed matches first, then fetched integrations.
            return loadedIntegrations;
        }

        /// <summary>
        /// Same selection rule for log agents. Here the loadedLogAgents parameter plays the part of
        /// the renaming list that the other methods take.
        /// </summary>
        internal List<LogAgent> GetLogAgentsForView(List<LogAgent> logAgents, Gallerel.Model.Config.LogView logView, bool loadLogAgents, List<LogAgent> loadedLogAgents)
        {
            // One comparer serves both branches. It works on IConfigItem, so the set operations
            // are typed to that interface and the results are cast back to LogAgent.
            var logAgentComparer = new Gallerel.Model.Config.Comparers.LogAgent_Id_Comparer();
            List<LogAgent> loadedRenamedLogAgents = new List<LogAgent>();

            if (!logView.ShowLogAgents || loadLogAgents)
            {
                // Cast back to LogAgent throws InvalidCastException if an item is not a LogAgent.
                loadedRenamedLogAgents = loadedLogAgents.Intersect<Gallerel.Model.Config.Interfaces.IConfigItem>(logView.LogAgents, logAgentComparer).Cast<LogAgent>().ToList();
                var notLoadedRenamedLogAgents = logView.LogAgents.Except<Gallerel.Model.Config.Interfaces.IConfigItem>(loadedLogAgents, logAgentComparer).Cast<LogAgent>().ToList();
                if (notLoadedRenamedLogAgents != null && notLoadedRenamedLogAgents.Count > 0)
                {
                    // Each unmatched log agent is fetched by LogAgentId. The manager's result is
                    // also cast to LogAgent.
                    notLoadedRenamedLogAgents = notLoadedRenamedLogAgents.Select(s => logAgentManager.GetById((int)s.LogAgentId)).Cast<LogAgent>().ToList();
                    loadedRenamedLogAgents.AddRange(notLoadedRenamedLogAgents);
                }
            }
            else if (logAgents != null)
            {
                // Used only when the view shows log agents and loading is not forced. A null
                // logAgents list gives an empty result.
                loadedRenamedLogAgents = loadedLogAgents.Intersect<Gallerel.Model.Config.Interfaces.IConfigItem>(logAgents, logAgentComparer).Cast<LogAgent>().ToList();
                var notLoadedRenamedLogAgents = logAgents.Except<Gallerel.Model.Config.Interfaces.IConfigItem>(loadedLogAgents, logAgentComparer).Cast<LogAgent>().ToList();
                if (notLoadedRenamedLogAgents != null && notLoadedRenamedLogAgents.Count > 0)
                {
                    notLoadedRenamedLogAgents = notLoadedRenamedLogAgents.Select(s => logAgentManager.GetById((int)s.LogAgentId)).Cast<LogAgent>().ToList();
                    loadedRenamedLogAgents.AddRange(notLoadedRenamedLogAgents);
                }
            }
            // Order: log agents found in loadedLogAgents first, then fetched ones.
            return loadedRenamedLogAgents;
        }

    }
}
