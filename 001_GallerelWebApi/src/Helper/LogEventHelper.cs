/*
 * Prepares flow-event details for the portal. Search fields defined on the event's message type
 * are merged into the event's own search field entries, given display metadata and state flags,
 * and hidden or marked according to the view rules. Entries left without a name are then dropped.
 * Two overloads cut the Integrations and System links from the services and contracts inside
 * transport contracts: one takes a keyed dictionary of lists, the other a flat list.
 */
using Gallerel.Model.Api.v4.FlowEventDetails;
using Gallerel.Model.Config;
using Gallerel.Model.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApi.Helper
{
    /// <summary>
    /// Helper methods for Log Events/Flow Events
    /// </summary>
    internal static class LogEventHelper
    {
        /// <summary>
        /// Mutates flowEvent in place. Entries in EventDetailsSearchFields whose id matches none of
        /// the message type's fields never get a Name here, which is why the final filter can
        /// remove them.
        /// </summary>
        internal static void UpdateSearchFieldsForEvent(Gallerel.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent, List<SearchField> searchFieldsInLogView, bool isAdminView, bool hideSearchFieldValuesInLogViews = true)
        {
            foreach (var searchField in flowEvent.MessageType.SearchFields)
            {
                // SingleOrDefault throws if the event holds two entries with this id, and returns
                // null when the field produced no entry.
                var currentSearchField = flowEvent.EventDetailsSearchFields.SingleOrDefault(sf => sf.SearchFieldId == searchField.SearchFieldId);

                if (currentSearchField == null)
                {
                    // Is the searchfield a Global SearchField, then it's OK to not display it.
                    if (searchField.SearchFieldExpressions.All(sfe => sfe.IsGlobal))
                    {
                        // All is true for an empty expression list, so a field without expressions
                        // is also skipped here.
                        continue;
                    }
                    else
                    {
                        // Otherwise a placeholder with no values is added, so the field still
                        // shows up and can be flagged as empty or ignored below. A null
                        // SearchFieldId throws at .Value.
                        currentSearchField = new FlowEventDetailsSearchField() { SearchFieldId = searchField.SearchFieldId.Value, SearchFieldValues = new List<FlowEventDetailsSearchFieldValue>() };

                        flowEvent.EventDetailsSearchFields.Add(currentSearchField);
                    }
                }

                currentSearchField.Name = searchField.Name;
                currentSearchField.ArtifactRenaming = searchField.ArtifactRenaming;
                currentSearchField.Description = searchField.Description;
                currentSearchField.WebSite = searchField.WebSite;
                currentSearchField.KnownSearchFieldDataType = searchField.GetKnownSearchFieldDataType();

                // The state is rebuilt from None on each call, so flags from an earlier run are
                // not kept.
                currentSearchField.SearchFieldState = FlowEventDetailsSearchFieldState.None;

                // The comparison uses the enum's underlying values: every state whose value is at
                // least Failed sets this flag.
                if (flowEvent.ProcessingState >= ProcessingState.Failed)
                {
                    currentSearchField.SearchFieldState |= (FlowEventDetailsSearchFieldState.ProcessingStateIsFailedOrIgnored);
                }

                // Admin views show every field. In other views, a field not listed for the view
                // either loses its values and is marked HideableWithSetting, or keeps them and is
                // marked DisplayableInAdminOnly.
                if (!isAdminView && !searchFieldsInLogView.Exists(sf => sf.SearchFieldId == searchField.SearchFieldId))
                {
                    if (hideSearchFieldValuesInLogViews)
                    {
                        currentSearchField.SearchFieldValues = new List<FlowEventDetailsSearchFieldValue>();
                        currentSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.HideableWithSetting;
                    }
                    else
                    {
                        // Display Only in AdminView
                        currentSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.DisplayableInAdminOnly;
                    }
                }

                // As with IsGlobal above, a field with no expressions counts as suppressed.
                if (searchField.SearchFieldExpressions.All(sfe => sfe.SuppressWarnings))
                {
                    currentSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.Suppressed;
                }

                // At most one of these three flags is set. For example, in a Processed event a
                // non-suppressed field with zero values gets IsEmpty, while a suppressed one with
                // zero values gets none of the three.
                if (currentSearchField.TotalNumberOfSearchFieldValues > 0)
                {
                    currentSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.HasValue;
                }
                else if (!currentSearchField.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.Suppressed) && flowEvent.ProcessingState == ProcessingState.Processed)
                {
                    currentSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.IsEmpty;
                }
                else if (flowEvent.ProcessingState == ProcessingState.Ignored)
                {
                    currentSearchField.SearchFieldState |= FlowEventDetailsSearchFieldState.Ignored;
                }
            }

            // No need to send Message Type back to Portal.
            flowEvent.MessageType.SearchFields = null;

            // Clean up from SearchFields with No Name.
            flowEvent.EventDetailsSearchFields = flowEvent.EventDetailsSearchFields.Where(sf => sf.Name != null).ToList();
        }


        /// <summary>
        /// Clears Integrations and System on the Service and Contract of every transport contract
        /// in every list of the dictionary. A null list or a null item throws.
        /// </summary>
        internal static void Repository_CleanServiceAndContractInTransportContracts(Dictionary<string, List<TransportContract>> transportContracts)
        {
            // CleanUp.
            foreach (var transportContract in transportContracts)
            {
                foreach (var transportItem in transportContract.Value)
                {
                    if (transportItem.Service != null)
                    {
                        transportItem.Service.Integrations = null;
                        transportItem.Service.System = null;
                    }

                    if (transportItem.Contract != null)
                    {
                        transportItem.Contract.Integrations = null;
                        transportItem.Contract.System = null;
                    }
                }
            }
        }

        /// <summary>
        /// Does the same cleanup for a flat list of transport contracts.
        /// </summary>
        internal static void Repository_CleanServiceAndContractInTransportContracts(IList<TransportContract> transportContracts)
        {
            // CleanUp.
            foreach (var transportItem in transportContracts)
            {
                if (transportItem.Service != null)
                {
                    transportItem.Service.Integrations = null;
                    transportItem.Service.System = null;
                }

                if (transportItem.Contract != null)
                {
                    transportItem.Contract.Integrations = null;
                    transportItem.Contract.System = null;
                }
            }

        }
    }
}
