/*
 * Defines an exception marked serializable that adds no state; its constructors pass their
 * message, inner exception or serialization arguments unchanged to the matching Exception
 * constructors.
 */
namespace TELTATRO.CRUD.DataAccess.MAUI.Exceptions;

[Serializable]
public class FriendlyException : Exception
{
    public FriendlyException()
    {
    }

    public FriendlyException(string? message) : base(message)
    {
    }

    public FriendlyException(string? message, Exception? innerException) : base(message, innerException)
    {
    }

    protected FriendlyException(
        System.Runtime.Serialization.SerializationInfo serializationInfo,
        System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext)
    {
    }
}
