/*
 * Defines the exceptions for failed message transformations. TransformMessageException is the
 * base, and two subclasses tell stylesheet errors apart from message body errors, so a caller can
 * catch one kind or both through the base type.
 */
using System;

namespace Gallerel.WebClient.Models.Exceptions
{
    public class TransformMessageException : Exception
    {
        public TransformMessageException() { }
        public TransformMessageException(string message) : base(message) { }
        public TransformMessageException(string message, Exception inner) : base(message, inner) { }
    }

    public class TransformMessageStylesheetException : TransformMessageException
    {
        /// <summary>
        /// LineNumber and LinePosition stay 0 unless assigned after construction, because no
        /// constructor sets them.
        /// </summary>
        public int LineNumber { get; set; }
        public int LinePosition { get; set; }
        public TransformMessageStylesheetException() { }
        public TransformMessageStylesheetException(string message) : base(message) { }
        public TransformMessageStylesheetException(string message, Exception inner) : base(message, inner) { }
    }

    public class TransformMessageBodyException : TransformMessageException
    {
        public int LineNumber { get; set; }
        public int LinePosition { get; set; }

        public TransformMessageBodyException() { }
        public TransformMessageBodyException(string message) : base(message) { }
        public TransformMessageBodyException(string message, Exception inner) : base(message, inner) { }
    }
}
