/*
 * Strips audit-style fields (creation, change and timestamp properties) from every generated
 * Swagger model schema except the LogAudit model, so documented models hide them while the audit
 * log type keeps them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http.Description;
using Swagger.Net;

namespace Gallerel.WebApi
{
    public class ApplyCustomSchemaFilters : ISchemaFilter
    {
        public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)

        {
            if (schema.properties != null && type != typeof(Gallerel.Model.Log.LogAudit))
            {
                // Both Timestamp and TimeStamp are listed so either casing is removed; names a
                // schema lacks are skipped.
                var keysToRemove = new string[] { "CreatedBy", "Created", "Changed", "ChangedBy", "Timestamp", "TimeStamp" };

                foreach (var key in keysToRemove)
                {
                    if (schema.properties.ContainsKey(key))
                    {
                        schema.properties.Remove(key);
                    }
                }
            }
        }
    }
}
