/*
 * A named user-defined field with an XPath and a regular expression, the MessageTypes it applies
 * to, a UserDefinedFieldType and its UserDefinedFieldValues. It starts active and keeps its own
 * deletion flag and audit fields rather than deriving from the config base classes. The type can
 * be set either as the enum or as an integer through a write-only property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Model.Config.Interfaces;
using Gallerel.Model.Log;

namespace Gallerel.Model.Config
{
    [Serializable]
    public class UserDefinedField
    {
        public UserDefinedField()
        {
            IsActive = true;
        }

        public int? UserDefinedFieldId { get; set; }


        /// <example>
        ///     "First Name"
        /// </example>
        [Required]
        public string Name { get; set; }


        /// <example>
        ///     "The first name of the customer."
        /// </example>
        public string Description { get; set; }


        /// <example>
        ///     m:Body/n:ApplicationInfoList/n:application/n:applicationInformation/n:firstName
        /// </example>
        public string Xpath { get; set; }


        /// <example>
        ///     <![CDATA[<Firstname>(.*?)</Firstname>]]>
        /// </example>
        public string RegEx { get; set; }

        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        /// <summary>
        /// These setters are internal, so code outside this assembly can read the audit values but
        /// cannot assign them.
        /// </summary>
        public string CreatedBy { get; internal set; }
        public DateTime Created { get; internal set; }
        public string ChangedBy { get; internal set; }
        public DateTime Changed { get; internal set; }

        /// <example>
        /// "StreamSingleV1", "MatNoProdNonRepeatingV1"
        /// </example>
        public IList<MessageType> MessageTypes { get; set; }


        /// <example>
        ///     0
        /// </example>
        public UserDefinedFieldType UserDefinedFieldType { get; set; }


        /// <example>
        ///     1
        /// </example>
        public int UserDefinedFieldTypeValue
        {
            // Follows the same Enum.Parse path as Service.DirectionValue: the integer's text is
            // parsed, so an undefined number yields an unnamed UserDefinedFieldType value instead
            // of an error.
            set => UserDefinedFieldType = (UserDefinedFieldType)Enum.Parse(typeof(UserDefinedFieldType), value.ToString());
        }


        /// <example>
        ///     [{"UserDefinedFieldValue 1..."},{"UserDefinedFieldValue 2"}]
        /// </example>
        public IList<UserDefinedFieldValue> UserDefinedFieldValues { get; set; }
    }
}
