/*
 * Serializable exception with no data of its own; its four constructors forward message, inner
 * exception or serialization info to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Gallerel.WebApi.Exceptions
{
    [Serializable]
    public class ProductKeyInvalidException : Exception
    {
        public ProductKeyInvalidException() { }
        public ProductKeyInvalidException(string message) : base(message) { }
        public ProductKeyInvalidException(string message, Exception inner) : base(message, inner) { }
        protected ProductKeyInvalidException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
