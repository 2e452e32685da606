using Gallerel.Model.Config;
using System;

namespace Gallerel.WebClient.Exceptions
{
    /// <summary>
    /// Raised for faulty search-field setups; the optional properties carry context for routing the
    /// error.
    /// </summary>
    public class SearchFieldException : Exception
    {
        public SearchFieldException()
        {
        }

        public SearchFieldException(string message) : base(message)
        {
        }

        public SearchFieldException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Determines if the DisplayFieldType is a Message Box, Event Log etc.
        /// This added information may be helpful in knowing which controller and Error View tol lead the user to.
        /// </summary>
        public DisplayFieldType? DisplayFieldType { get; set; }

        /// <summary>
        /// Cause of exception
        /// </summary>
        public int? SearchFieldId { get; set; }
    }
}
