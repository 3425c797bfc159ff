// Stand-in for TELTATRO.Messaging.Core.ServiceBus of the maker's TELTATRO.Messaging.Core library,
// written from 006's callers: DataGrid and CustomDataGridAdaptor take an
// IMessagePublisher<CRUDOperationNotification> parameter and call
// `await publisher.EnqueueMessage(notification, TypeNameHandling.All)`.
using Newtonsoft.Json;

namespace TELTATRO.Messaging.Core.ServiceBus
{
    /// <summary>Puts messages of one type on a queue for delivery to whoever listens.</summary>
    public interface IMessagePublisher<T>
    {
        /// <summary>
        /// Enqueues the message, serialized as JSON; <paramref name="typeNameHandling"/> says whether
        /// .NET type names go into the payload (All: on every object).
        /// </summary>
        Task EnqueueMessage(T message, TypeNameHandling typeNameHandling);
    }
}
