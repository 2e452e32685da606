/*
 * Keeps stylesheets in the Stylesheet table through the ConfigItemManager base and links each one
 * to message types in StylesheetInMessageType. Fill attaches the full message types to loaded
 * stylesheets, and SaveLinks replaces those links on save. GetLightByMessageType reads the active
 * stylesheets of one message type directly, without their links.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Model.Config;

namespace IBSS.Libraries.Core
{
    /// <summary>
    /// The stylesheets that render message bodies, each for some message types.
    /// </summary>
    public class StylesheetManager : ConfigItemManager<Stylesheet>
    {
        public StylesheetManager(string connectionString, string userName) : base(connectionString, userName)
        {
        }

        protected override string Table => "Stylesheet";

        protected override string IdColumn => "StylesheetId";

        public int CountAll(string filter) => CountItems(true, filter);

        public int CountAllActive(string filter) => CountItems(false, filter);

        public IList<Stylesheet> GetAll(int numberOfItems, int page, string filter, string orderBy) => GetItems(true, numberOfItems, page, filter, orderBy);

        public IList<Stylesheet> GetAllActive(int numberOfItems, int page, string filter, string orderBy) => GetItems(false, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// The active stylesheets of the message type, without their templates.
        /// </summary>
        public List<Stylesheet> GetLightByMessageType(int messageTypeId)
        {
            using (var connection = Open())
            {
                // Only the id, name, description and template type are selected, so other
                // properties keep their defaults; inactive or deleted stylesheets are left out,
                // and the results are sorted by name.
                return connection.Query<Stylesheet>(
                    "SELECT s.StylesheetId, s.Name, s.Description, s.TemplateType FROM Stylesheet s JOIN StylesheetInMessageType l ON l.StylesheetId = s.StylesheetId " +
                    "WHERE l.MessageTypeId = @messageTypeId AND s.IsActive = 1 AND s.IsDeleted = 0 ORDER BY s.Name", new { messageTypeId }).ToList();
            }
        }

        protected override void Fill(IDbConnection connection, List<Stylesheet> items)
        {
            foreach (var item in items)
            {
                // Loads every column of each linked message type, sorted by name, with one query
                // per stylesheet.
                item.MessageTypes = connection.Query<MessageType>(
                    "SELECT m.* FROM MessageType m JOIN StylesheetInMessageType l ON l.MessageTypeId = m.MessageTypeId WHERE l.StylesheetId = @id ORDER BY m.Name",
                    new { id = item.StylesheetId }).ToList();
            }
        }

        protected override void SaveLinks(IDbConnection connection, Stylesheet item, int id)
        {
            // A null list keeps the existing links, while an empty list removes them all.
            if (item.MessageTypes == null)
                return;

            connection.Execute("DELETE FROM StylesheetInMessageType WHERE StylesheetId = @id", new { id });
            // Message types without an id are skipped and duplicate ids are written once; Dapper
            // runs the insert once for each remaining id.
            connection.Execute("INSERT INTO StylesheetInMessageType (StylesheetId, MessageTypeId) VALUES (@id, @messageTypeId)",
                item.MessageTypes.Where(m => m.MessageTypeId.HasValue).Select(m => m.MessageTypeId.Value).Distinct().Select(messageTypeId => new { id, messageTypeId }));
        }
    }
}
