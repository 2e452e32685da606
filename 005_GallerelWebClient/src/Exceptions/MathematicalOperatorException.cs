using Gallerel.Model.Config;
using System;

namespace Gallerel.WebClient.Exceptions
{
    /// <summary>
    /// Raised for faulty operator setups; DisplayFieldType is optional and null when not set.
    /// </summary>
    public class MathematicalOperatorException : Exception
    {
        public MathematicalOperatorException()
        {
        }

        public MathematicalOperatorException(string message) : base(message)
        {
        }

        public MathematicalOperatorException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Determines if the DisplayFieldType is a Message Box, Event Log etc.
        /// This added information may be helpful in knowing which controller and Error View tol lead the user to.
        /// </summary>
        public DisplayFieldType? DisplayFieldType { get; set; }
    }
}
