/*
 * Defines an exception type with no members of its own and the four usual constructors: empty,
 * message, message with inner exception, and the protected serialization constructor that passes
 * its arguments to the base.
 */
namespace TELTATRO.CRUD.DataAccess.MAUI.Exceptions;

public class CouldNotConnectException : Exception
{
    public CouldNotConnectException()
    {
    }

    public CouldNotConnectException(string? message) : base(message)
    {
    }

    public CouldNotConnectException(string? message, Exception? innerException) : base(message, innerException)
    {
    }

    protected CouldNotConnectException(
        System.Runtime.Serialization.SerializationInfo serializationInfo,
        System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {
    }
}
