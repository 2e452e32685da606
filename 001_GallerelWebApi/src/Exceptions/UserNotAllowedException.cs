/*
 * Serializable exception with no fields of its own; each constructor passes its arguments straight
 * to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Gallerel.WebApi.Exceptions
{
    [Serializable]
    public class UserNotAllowedException : Exception
    {
        public UserNotAllowedException() { }
        public UserNotAllowedException(string message) : base(message) { }
        public UserNotAllowedException(string message, Exception inner) : base(message, inner) { }
        protected UserNotAllowedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
