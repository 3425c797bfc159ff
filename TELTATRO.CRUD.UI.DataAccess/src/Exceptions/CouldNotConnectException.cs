/*
 * Signals a connection failure using only the standard message and inner-exception constructors,
 * with no extra state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace TELTATRO.CRUD.DataAccess.Exceptions
{
    public class CouldNotConnectException : Exception
    {
        public CouldNotConnectException()
        {
        }

        public CouldNotConnectException(string message) : base(message)
        {
        }

        public CouldNotConnectException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization constructor only passes its arguments to the base Exception.
        /// </summary>
        protected CouldNotConnectException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
