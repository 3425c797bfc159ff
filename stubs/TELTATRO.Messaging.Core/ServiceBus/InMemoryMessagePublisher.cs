// Stand-in for a message bus of the maker's TELTATRO.Messaging.Core library: a plain in-process
// publisher that a host registers for IMessagePublisher<T> (the host example does). No broker.
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace TELTATRO.Messaging.Core.ServiceBus
{
    /// <summary>One enqueued message: its JSON payload as it would travel, and when it was enqueued.</summary>
    public sealed record EnqueuedMessage(string Payload, TypeNameHandling TypeNameHandling, DateTime EnqueuedAtUtc);

    /// <summary>
    /// Serializes each message with the requested TypeNameHandling, keeps the payload (Messages, in
    /// order) and delivers a copy read back from the payload to every subscriber, in the order they
    /// subscribed. A subscriber's exception propagates to the caller of EnqueueMessage.
    /// </summary>
    public class InMemoryMessagePublisher<T> : IMessagePublisher<T>
    {
        private readonly ConcurrentQueue<EnqueuedMessage> _messages = new();
        private readonly List<Func<T, Task>> _subscribers = new();

        /// <summary>Every message enqueued so far, oldest first.</summary>
        public IReadOnlyCollection<EnqueuedMessage> Messages => _messages.ToArray();

        /// <summary>Registers a handler for later messages; disposing the result unregisters it.</summary>
        public IDisposable Subscribe(Func<T, Task> handler)
        {
            ArgumentNullException.ThrowIfNull(handler);
            lock (_subscribers) _subscribers.Add(handler);
            return new Subscription(() => { lock (_subscribers) _subscribers.Remove(handler); });
        }

        public async Task EnqueueMessage(T message, TypeNameHandling typeNameHandling)
        {
            var settings = new JsonSerializerSettings { TypeNameHandling = typeNameHandling };
            var payload = JsonConvert.SerializeObject(message, typeof(T), settings);
            _messages.Enqueue(new EnqueuedMessage(payload, typeNameHandling, DateTime.UtcNow));

            Func<T, Task>[] subscribers;
            lock (_subscribers) subscribers = _subscribers.ToArray();
            foreach (var subscriber in subscribers)
            {
                // Each subscriber gets its own copy, as it would from a real queue.
                var delivered = JsonConvert.DeserializeObject<T>(payload, settings)!;
                await subscriber(delivered);
            }
        }

        private sealed class Subscription(Action unsubscribe) : IDisposable
        {
            private Action? _unsubscribe = unsubscribe;

            public void Dispose() => Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
        }
    }
}
