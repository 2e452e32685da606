/*
 * Two Swagger filters shape the generated API document: one rewrites every path key to lower case,
 * and the other strips audit fields from the schemas of all types except LogAudit. Swagger.Net
 * calls each filter's Apply while it builds the document, and the filters share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Model.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Swagger.Net;
using Swagger.Net.Annotations;

namespace Gallerel.WebApi.App_Start
{
    public class SwaggerGallerelStyle
    {
        public class LowercaseDocumentFilter : IDocumentFilter
        {
            /// <summary>
            /// Keys that are already lower case are left alone. Mixed-case keys are collected first
            /// and changed only after the loop, so the dictionary is not modified while it is being
            /// enumerated.
            /// </summary>
            public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, System.Web.Http.Description.IApiExplorer apiExplorer)
            {
                var paths = swaggerDoc.paths;
                var newPaths = new Dictionary<string, PathItem>();

                var pathsToRemove = new List<string>();

                foreach (var path in paths)
                {
                    var newKey = path.Key.ToLower();

                    if (newKey != path.Key)
                    {
                        pathsToRemove.Add(path.Key);
                        // Mixed-case keys that lower to the same value, such as /Api/Items and
                        // /API/Items, make Dictionary.Add throw here.
                        newPaths.Add(newKey, path.Value);
                    }
                }

                foreach (var pathToRemove in pathsToRemove)
                {
                    swaggerDoc.paths.Remove(pathToRemove);
                }

                foreach (var newPath in newPaths.OrderByDescending(p => p.Key))
                {
                    swaggerDoc.paths.Add(newPath.Key, newPath.Value);
                }
            }
        }

        public class ApplySkipCreatedChangedTimestapSchemaFilters : ISchemaFilter
        {
            public void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type)
            {
                if (schema.properties != null && type != typeof(LogAudit))
                {
                    var propertyToCleanup = new string[] { "CreatedBy", "Created", "Changed", "ChangedBy", "Timestamp", "TimeStamp" };

                    foreach (var propertyName in propertyToCleanup)
                    {
                        if (schema.properties.ContainsKey(propertyName))
                        {
                            schema.properties.Remove(propertyName);
                        }
                    }
                }
            }
        }
    }
}
