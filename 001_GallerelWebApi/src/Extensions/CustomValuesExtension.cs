/*
 * Extension methods that prepare a repository item's custom values. One strips the raw file bytes
 * from every embedded-file value, and the other readies metadata values for duplication by
 * clearing their ids and re-encoding the file content as Base64.
 */
using Gallerel.Model.Config;
using Gallerel.Model.Config.Interfaces;

namespace Gallerel.WebApi.Extensions
{
    internal static class CustomValuesExtension
    {
        /// <summary>
        /// Null-safe on CustomFields, CustomMetaDatas and each CustomValues list; only the File
        /// bytes are cleared, and other value properties are left as they are.
        /// </summary>
        internal static void ClearCustomValueFile(this IRepositoryItem item)
        {
            if (item.CustomFields != null)
            {
                foreach (var field in item.CustomFields)
                {
                    if (field.CustomValues != null)
                    {
                        // A field's type is read from ValueType.CustomFieldTypeId, while metadata
                        // below uses its DataType directly.
                        if (field.ValueType.CustomFieldTypeId == CustomFieldType.EmbeddedFile)
                        {
                            foreach (var value in field.CustomValues)
                            {
                                value.File = null;
                            }
                        }
                    }
                }
            }

            if (item.CustomMetaDatas != null)
            {
                foreach (var customMetadata in item.CustomMetaDatas)
                {
                    if (customMetadata.CustomValues != null && customMetadata.DataType == CustomMetaDataType.EmbeddedFile)
                    {
                        foreach (var value in customMetadata.CustomValues)
                        {
                            value.File = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects CustomMetaDatas and every CustomValues list to be non-null. Unlike
        /// ClearCustomValueFile, it touches custom metadata only and leaves custom fields alone.
        /// </summary>
        internal static void UpdateCustomValueBeforeDuplicate(this IRepositoryItem item)
        {
            foreach (var custommetadata in item.CustomMetaDatas)
            {
                // UrlLink, Password and Regex values keep their CustomValueId; every other type
                // has its ids cleared.
                if (custommetadata.DataType != CustomMetaDataType.UrlLink &&
                    custommetadata.DataType != CustomMetaDataType.Password && 
                    custommetadata.DataType != CustomMetaDataType.Regex)
                {
                    custommetadata.CustomValues.ForEach(x => x.CustomValueId = null);
                }

                if (custommetadata.DataType == CustomMetaDataType.EmbeddedFile)
                {
                    foreach (var value in custommetadata.CustomValues)
                    {
                        // File must still hold bytes here, since Convert.ToBase64String throws
                        // ArgumentNullException on null. For example, bytes {1,2,3} become "AQID".
                        value.FileBase64 = System.Convert.ToBase64String(value.File);
                        value.FileChanged = true;
                    }
                }
            }
        }
    }
}
