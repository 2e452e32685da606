/*
 * Reads and writes monitor agent records by calling stored procedures through Dapper, on
 * connections from the DataAccess base class. Query turns joined rows into agents, each with its
 * own resources, categories and applications, while Query_Basic maps flat rows to bare agents.
 * Insert and Update share one parameter builder, and most writes also send the base class's
 * currentUser and a correlation id. UpdateSync, UpdatePing, UpdateLogText and Delete wrap their
 * calls in a TransactionScope. The two WithoutTransaction methods open no scope of their own; they
 * compare an agent list for a monitor view with its old list by id and delete or insert links.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Gallerel.Authorization.DAL.Abstractions;
using Gallerel.DAL;
using Gallerel.DAL.Dapper;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Gallerel.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;

namespace Gallerel.Authorization.DAL;

/// <summary>
/// MonitorAgent Repository
/// </summary>
/// <seealso cref="DataAccess" />
	/// <seealso cref="Gallerel.Authorization.DAL.Abstractions.IMonitorAgentsRepository" />
public class MonitorAgentsRepository : DataAccess, IMonitorAgentsRepository
{
	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="MonitorAgentsRepository" /> class.
	/// </summary>
	public MonitorAgentsRepository(IConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base(configuration, httpContextAccessor)
	{
	}
	#endregion

	#region Public methods

	#region SelectAll
	/// <summary>
	/// Selects All MonitorAgent
	/// </summary>
	/// <returns>List of MonitorAgent</returns>
	public List<MonitorAgent> SelectAll(bool includeDeleted)
	{
		// Only the deleted-rows flag is sent, with no paging, filter or order parameters, and the
		// agents come back from Query with their child lists filled in.
		var p = new DynamicParameters();
		p.Add("@includeDeleted", includeDeleted);

		var result = Query(p, "cnfg_MonitorAgents_SelectAll");

		return result;
	}

	/// <summary>
	/// Calls the same procedure as SelectAll(bool). Filter and agentType are added only when
	/// non-empty, and orderBy only when not blank, so unset values are left out rather than sent as
	/// empty strings.
	/// </summary>
	public List<MonitorAgent> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string agentType = "", bool basicModel = false, string orderBy = null)
	{
		var p = new DynamicParameters();
		p.Add("@includeDeleted", includeDeleted);
		p.Add("@numberOfItems", numberOfItems);
		p.Add("@page", page);
		p.Add("@basicModel", basicModel);

		if (!string.IsNullOrEmpty(filter))
		{
			p.Add("@filter", filter);
		}

		if (!string.IsNullOrEmpty(agentType))
		{
			p.Add("@agentType", agentType);
		}

		if (!string.IsNullOrWhiteSpace(orderBy))
		{
			p.Add("@orderBy", orderBy);
		}

		var result = Query(p, "cnfg_MonitorAgents_SelectAll");

		return result.ToList();
	}

	/// <summary>
	/// Applies the same filter and agentType rules as the paged SelectAll, so a page and its total
	/// can be built from the same inputs.
	/// </summary>
	public int CountAll(bool includeDeleted, string filter = "", string agentType = "")
	{
		var p = new DynamicParameters();
		p.Add("@includeDeleted", includeDeleted);

		if (!string.IsNullOrEmpty(filter))
		{
			p.Add("@filter", filter);
		}

		if (!string.IsNullOrEmpty(agentType))
		{
			p.Add("@agentType", agentType);
		}

		var result = Count(p, "cnfg_MonitorAgents_CountAll");

		return result;
	}

	#endregion


	#region SelectById
	/// <summary>
	/// Selects MonitorAgent byId
	/// </summary>
	/// <param name="monitorAgentId">MonitorAgent Identity</param>
	/// <returns>MonitorAgent</returns>
	public MonitorAgent SelectById(int monitorAgentId, bool basicModel = false)
	{
		var p = new DynamicParameters();
		p.Add("@monitorAgentId", monitorAgentId);
		p.Add("@basicModel", basicModel);

		var result = Query(p, "cnfg_MonitorAgents_SelectById");

		// Query merges joined rows by agent id, so one agent with many children is one element;
		// FirstOrDefault gives null when no row matches.
		return result.FirstOrDefault();
	}
	#endregion

	#region SelectByName
	/// <summary>
	/// Selects MonitorAgent By Name
	/// </summary>
	/// <param name="name">MonitorAgent Name</param>
	/// <returns>MonitorAgent</returns>
	public virtual MonitorAgent SelectByName(string name)
	{
		var p = new DynamicParameters();
		p.Add("@name", name);

		var result = Query(p, "cnfg_MonitorAgents_SelectByName");

		return result.FirstOrDefault();
	}
	#endregion

	#region SelectByMonitorViewId
	/// <summary>
	/// Selects All MonitorAgents in a Monitor View
	/// </summary>
	/// <returns>List of MonitorAgent</returns>
	public List<MonitorAgent> SelectByMonitorViewId(int monitorViewId, bool includeDeleted)
	{
		var p = new DynamicParameters();
		p.Add("@includeDeleted", includeDeleted);
		p.Add("@monitorViewId", monitorViewId);

		var result = Query(p, "cnfg_MonitorAgents_SelectByMonitorViewId");

		return result.ToList();
	}

	/// <summary>
	/// Unlike the SelectAll overload, filter is always sent, even when empty. Query_Basic is used,
	/// so Resources, Categories and Applications are not filled in here.
	/// </summary>
	public List<MonitorAgent> SelectAllByMonitorViewId(int monitorViewId, int numberOfItems, int page, string filter = "", string orderBy = null)
	{
		var p = new DynamicParameters();
		p.Add("@monitorViewId", monitorViewId);
		p.Add("@numberOfItems", numberOfItems);
		p.Add("@page", page);
		p.Add("@filter", filter);

		if (!string.IsNullOrWhiteSpace(orderBy))
		{
			p.Add("@orderBy", orderBy);
		}

		var result = Query_Basic(p, "cnfg_MonitorAgents_SelectAllByMonitorViewId");

		return result;
	}

	internal List<MonitorAgent> SelectAllByMonitorViewId(int monitorViewId, bool includeDeleted)
	{
		// Sends only the view id, with no paging, filter or order parameters.
		var p = new DynamicParameters();
		p.Add("@monitorViewId", monitorViewId);

		var result = Query_Basic(p, "cnfg_MonitorAgents_SelectAllByMonitorViewId");

		return result;
	}

	public int CountAllByMonitorViewId(int monitorViewId, string filter = "")
	{
		var p = new DynamicParameters();
		p.Add("@monitorViewId", monitorViewId);
		// Filter is always sent here, as in SelectAllByMonitorViewId.
		p.Add("@filter", filter);

		var result = Count(p, "cnfg_MonitorAgents_CountAllByMonitorViewId");

		return result;
	}
	#endregion

	#region Insert
	/// <summary>
	/// Insert MonitorAgent
	/// </summary>
	/// <param name="monitorAgent">MonitorAgent</param>
	/// <returns>MonitorAgent</returns>
	public MonitorAgent Insert(MonitorAgent monitorAgent, Guid correlationId)
	{
		var p = CreateDefaultInsertUpdateParameters(monitorAgent, correlationId);

		// Single throws if the procedure returns no agent, or rows for more than one distinct
		// agent id.
		return Query(p, "cnfg_MonitorAgents_Insert").Single();
	}

	#region CreateDefaultInsertUpdateParameters
	/// <summary>
	/// Shared by Insert and Update; Update adds the agent id afterwards. Name, Description and
	/// WebSite are read through a cast to MonitorItem, so if MonitorAgent declares members with
	/// these names that hide them, the MonitorItem values are the ones sent.
	/// </summary>
	private DynamicParameters CreateDefaultInsertUpdateParameters(MonitorAgent monitorAgent, Guid correlationId)
	{
		var p = new DynamicParameters();
		p.Add("@name", ((MonitorItem)monitorAgent).Name);
		p.Add("@description", ((MonitorItem)monitorAgent).Description);
		p.Add("@authenticationEnabled", monitorAgent.AuthenticationEnabled);
		p.Add("@authenticationKey", monitorAgent.AuthenticationKey);
		p.Add("@serviceURL", monitorAgent.ServiceURL);
		p.Add("@pollingInterval", monitorAgent.PollingInterval);
		p.Add("@timeout", monitorAgent.Timeout);
		p.Add("@retryCount", monitorAgent.RetryCount);
		p.Add("@retryInterval", monitorAgent.RetryInterval);
		p.Add("@website", ((MonitorItem)monitorAgent).WebSite);
		p.Add("@domainUser", currentUser);
		p.Add("@correlationId", correlationId);

		return p;
	}
	#endregion
	#endregion

	#region Update
	/// <summary>
	/// Update MonitorAgent
	/// </summary>
	/// <param name="monitorAgent">MonitorAgent</param>
	/// <returns>MonitorAgent</returns>
	public MonitorAgent Update(MonitorAgent monitorAgent, Guid correlationId)
	{
		var p = CreateDefaultInsertUpdateParameters(monitorAgent, correlationId);

		// The id is the only parameter Update adds to the shared set.
		p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);

		return Query(p, "cnfg_MonitorAgents_Update").Single();
	}
	#endregion

	#region UpdateSync
	/// <summary>
	/// Update MonitorAgent After Sync
	/// </summary>
	/// <param name="monitorAgent">MonitorAgent</param>
	/// <returns>MonitorAgent</returns>
	public MonitorAgent UpdateSync(MonitorAgent monitorAgent, Guid correlationId)
	{
		// Sends only the id, server, environment, version, agent type and the two capability
		// flags; name, URL, polling and retry values are not part of this parameter set.
		var p = new DynamicParameters();
		p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);
		p.Add("@server", monitorAgent.Server);
		p.Add("@environment", monitorAgent.Environment);
		p.Add("@version", monitorAgent.Version);
		p.Add("@agentType", monitorAgent.AgentType);
		p.Add("@isSupportingMetrics", monitorAgent.IsSupportingMetrics);
		p.Add("@isSupportingDynamicValues", monitorAgent.IsSupportingDynamicValues);
		p.Add("@domainUser", currentUser);
		p.Add("@correlationId", correlationId);

		// Required joins an ambient transaction if one exists. Query opens its connection inside
		// the scope. If it throws, Complete is never reached and the scope is disposed
		// uncompleted. The result replaces the passed-in reference and is null when the procedure
		// returns no row.
		using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
		{
			monitorAgent = Query(p, "cnfg_MonitorAgents_UpdateSync").FirstOrDefault();

			scope.Complete();

			return monitorAgent;
		}
	}
	#endregion

	#region UpdatePing
	/// <summary>
	/// Update MonitorAgent last ping
	/// </summary>
	/// <param name="monitorAgentId">MonitorAgent</param>
	/// <param name="aliveState">aliveState</param>
	public void UpdatePing(int monitorAgentId, bool aliveState, DateTime lastPing)
	{
		using (SqlConnection conn = GetSqlConnection())
		{
			var p = new DynamicParameters();
			p.Add("@monitorAgentId", monitorAgentId);
			p.Add("@isAlive", aliveState);

			// DateTime.MinValue, for example default(DateTime), means there is no ping time and is
			// written as a database NULL.
			if (lastPing.Equals(DateTime.MinValue))
			{
				p.Add("@lastPing", System.DBNull.Value);
			}
			else
			{
				p.Add("@lastPing", lastPing);
			}

			p.Add("@domainUser", currentUser);

			using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
			{
				conn.Execute("cnfg_MonitorAgents_UpdatePing", p, null, null, commandType: CommandType.StoredProcedure);

				// Complete must come before the scope is disposed; without it the update is rolled
				// back when the using block ends.
				scope.Complete();

				return;
			}
		}
	}
	#endregion

	#region UpdateLogText
	/// <summary>
	/// Update MonitorAgent Log Text
	/// </summary>
	/// <param name="monitorAgentId">MonitorAgent</param>
	/// <param name="logText">logText</param>
	public void UpdateLogText(int monitorAgentId, string logText)
	{
		using (SqlConnection conn = GetSqlConnection())
		{
			var p = new DynamicParameters();
			p.Add("@monitorAgentId", monitorAgentId);
			p.Add("@logText", logText);
			p.Add("@domainUser", currentUser);

			using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// The log text is passed unchanged, and the procedure's result is discarded.
				conn.Execute("cnfg_MonitorAgents_UpdateLogText", p, null, null, commandType: CommandType.StoredProcedure);

				scope.Complete();

				return;
			}
		}
	}
	#endregion

	#region Delete
	public void Delete(int monitorAgentId, Guid? correlationId)
	{
		using (SqlConnection conn = GetSqlConnection())
		{
			var p = new DynamicParameters();
			p.Add("@monitorAgentId", monitorAgentId);
			p.Add("@domainUser", currentUser);

			// The correlation id is sent only when one is given.
			if (correlationId.HasValue)
			{
				p.Add("@correlationId", correlationId);
			}

			using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// The same parameter object is passed to all four procedures, so each gets the
				// agent id and user, plus the correlation id when present. The agent row is
				// deleted first, then its resources, categories and applications. Complete is
				// reached only after all four succeed.
				conn.Execute("cnfg_MonitorAgents_Delete", p, null, null, commandType: CommandType.StoredProcedure);
				conn.Execute("cnfg_Resources_DeleteByMonitorAgentId", p, null, null, commandType: CommandType.StoredProcedure);
				conn.Execute("cnfg_Categories_DeleteByMonitorAgentId", p, null, null, commandType: CommandType.StoredProcedure);
				conn.Execute("cnfg_Applications_DeleteByMonitorAgentId", p, null, null, commandType: CommandType.StoredProcedure);

				scope.Complete();

				return;
			}
		}
	}
	#endregion

	#region Restore
	/// <summary>
	/// Runs through the base Execute with no scope of its own, and calls only the agent procedure;
	/// no child restore procedures are called here.
	/// </summary>
	public void Restore(int monitorAgentId, Guid correlationId)
	{
		var p = new DynamicParameters();
		p.Add("@monitorAgentId", monitorAgentId);
		p.Add("@domainUser", currentUser);
		p.Add("@correlationId", correlationId);

		Execute(p, "cnfg_MonitorAgents_Restore");
	}
	#endregion

	#region WithoutTransaction_DeleteMonitorAgentsInMonitorView
	/// <summary>
	/// Removes view links for agents in the old list that are missing from the new one, matched by
	/// id. The new list may be null and then counts as empty, which removes every old link. The old
	/// list is not null-checked, so callers must pass one.
	/// </summary>
	public void WithoutTransaction_DeleteMonitorAgentsInMonitorView(int monitorViewId, List<MonitorAgent> monitorAgents, List<MonitorAgent> oldMonitorAgents, Guid correlationId)
	{
		// The same as empty list
		if (monitorAgents == null)
		{
			monitorAgents = new List<MonitorAgent>();
		}

		// Remove the ones no longer needed
		foreach (var monitorAgent in oldMonitorAgents.Except(monitorAgents, new MonitorAgent_Id_Comparer()).ToList<MonitorAgent>())
		{
			var p = new DynamicParameters();
			p.Add("@monitorAgentId", monitorAgent.MonitorAgentId.Value);
			p.Add("@monitorViewId", monitorViewId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			Execute(p, "cnfg_MonitorAgentsInMonitorViews_Delete");
		}
	}
	#endregion

	#region WithoutTransaction_InsertOrUpdateMonitorAgentInMonitorView
	/// <summary>
	/// Adds view links for agents in the new list whose id is not in the old list. A null or empty
	/// new list returns at once; removing links is left to the delete method. A null old list means
	/// every agent gets inserted.
	/// </summary>
	public void WithoutTransaction_InsertOrUpdateMonitorAgentsInMonitorView(int monitorViewId, List<MonitorAgent> monitorAgents, List<MonitorAgent> oldMonitorAgents, Guid correlationId)
	{
		if (monitorAgents == null || monitorAgents.Count == 0)
		{
			// We have nothing to update
			return;
		}

		if (oldMonitorAgents == null)
		{
			// We do not care. Just create everything...
			oldMonitorAgents = new List<MonitorAgent>();
		}

		// Insert not existing
		foreach (var monitorAgent in monitorAgents)
		{
			var p = new DynamicParameters();
			p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);
			p.Add("@monitorViewId", monitorViewId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			// Only create if this monitorAgent do not exist all ready
			if (!oldMonitorAgents.Contains(monitorAgent, new MonitorAgent_Id_Comparer()))
			{
				Execute(p, "cnfg_MonitorAgentsInMonitorViews_Insert");
			}
		}
	}
	#endregion

	#endregion

	#region Query
	/// <summary>
	/// Builds the result list inside the mapping callback; Dapper's own return value is not used.
	/// splitOn marks where the Resource, Category and Application columns begin. Rows must be
	/// grouped by agent, because a new agent starts each time MonitorAgentId changes, so an id that
	/// comes back later becomes a second entry.
	/// </summary>
	protected List<MonitorAgent> Query(DynamicParameters p, string procedureName)
	{
		MonitorAgent current = null;
		Resource currentResource = null;
		Category currentCategory = null;
		Application currentApplication = null;

		List<MonitorAgent> monitorAgents = new List<MonitorAgent>();

		using (SqlConnection conn = GetSqlConnection())
		{
			conn.Query
				<MonitorAgent, Resource, Category, Application, MonitorAgent>
				(
				procedureName,
				(ma, r, c, a) =>
				{
					if (current == null || current.MonitorAgentId != ma.MonitorAgentId)
					{
						// Child lists are reset for each new agent, and the current child pointers
						// are cleared so the previous agent's resource is never linked to this
						// one.
						ma.Resources = new List<Resource>();
						ma.Categories = new List<Category>();
						ma.Applications = new List<Application>();

						current = ma;
						monitorAgents.Add(current);

						currentResource = null;
						currentCategory = null;
						currentApplication = null;
					}

					// Found resource?
					if (r != null && !current.Resources.Any(resource => resource.ResourceId == r.ResourceId))
					{
						// A resource already in the list leaves currentResource unchanged, so the
						// category and application on that row go to the last newly added
						// resource.
						currentResource = r;
						current.Resources.Add(currentResource);
					}

					// Found category?
					if (c != null && !current.Categories.Any(category => category.CategoryId == c.CategoryId))
					{
						// A new category becomes current, replaces the current resource's
						// Category, and is added to the agent's list.
						currentCategory = c;

						if (currentResource != null)
						{
							currentResource.Category = currentCategory;
						}

						current.Categories.Add(currentCategory);
					}
					else if (c != null && currentResource != null && currentResource.Category == null)
					{
						// Example: rows (R1,C1) and (R2,C1). The first adds C1 and sets
						// R1.Category; the second adds R2, finds C1 already listed, and sets
						// R2.Category to that row's own object, not to the instance stored in
						// Categories.
						currentResource.Category = c;
					}

					// Found application?
					if (a != null && !current.Applications.Any(application => application.ApplicationId == a.ApplicationId))
					{
						// Applications follow the same rules as categories, including the fallback
						// branch below.
						currentApplication = a;

						if (currentResource != null)
						{
							currentResource.Application = currentApplication;
						}

						current.Applications.Add(currentApplication);
					}
					else if (a != null && currentResource != null && currentResource.Application == null)
					{
						currentResource.Application = a;
					}

					return current;
				},
				p,
				splitOn: "ResourceId,CategoryId,ApplicationId",
				commandType: CommandType.StoredProcedure
				);
		}

		return monitorAgents;
	}

	/// <summary>
	/// Maps each row to one MonitorAgent with no joins or merging, so duplicate rows stay separate
	/// and no child lists are filled in.
	/// </summary>
	protected List<MonitorAgent> Query_Basic(DynamicParameters p, string procedureName)
	{
		using (SqlConnection conn = GetSqlConnection())
		{
			return conn.Query<MonitorAgent>(
				procedureName,
				p,
				commandType: CommandType.StoredProcedure
				).ToList();
		}
	}
	#endregion
}
