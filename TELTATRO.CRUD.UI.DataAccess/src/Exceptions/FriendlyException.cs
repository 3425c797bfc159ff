/*
 * Exception type holding a message that can be shown to users, with the standard constructors and
 * no extra state beyond the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace TELTATRO.CRUD.DataAccess.Exceptions
{
    [Serializable]
    public class FriendlyException : Exception
    {
        public FriendlyException()
        {
        }

        public FriendlyException(string message) : base(message)
        {
        }

        public FriendlyException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization support comes from the attribute together with this protected constructor.
        /// </summary>
        protected FriendlyException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext)
        {
        }
    }
}
