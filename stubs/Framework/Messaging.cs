// Replacement of the maker's framework message bus: written here from this module's callers, not
// the maker's code. Requests go to the one handler registered for their type; events go to every
// handler registered for theirs.
namespace Solribex.Framework.Aplicacao.Messaging;

/// <summary>
/// A request whose handler answers with a <typeparamref name="TResponse"/>.
/// </summary>
public interface IRequest<TResponse>
{
}

public class Bus
{
    private readonly Dictionary<Type, Delegate> requestHandlers = [];
    private readonly Dictionary<Type, List<Delegate>> eventHandlers = [];

    public void RegisterRequestHandler<TRequest, TResponse>(Func<TRequest, CancellationToken, Task<TResponse>> handler)
        where TRequest : IRequest<TResponse>
    {
        Func<IRequest<TResponse>, CancellationToken, Task<TResponse>> untyped =
            (request, cancellationToken) => handler((TRequest)request, cancellationToken);
        lock (requestHandlers) requestHandlers[typeof(TRequest)] = untyped;
    }

    /// <summary>
    /// Runs the handler registered for the request's runtime type; throws when there is none.
    /// </summary>
    public Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
    {
        Delegate handler;
        lock (requestHandlers) requestHandlers.TryGetValue(request.GetType(), out handler);
        if (handler is not Func<IRequest<TResponse>, CancellationToken, Task<TResponse>> typed)
        {
            throw new InvalidOperationException($"No handler is registered for the request {request.GetType()}.");
        }

        return typed(request, cancellationToken);
    }

    /// <summary>
    /// Registers an event handler; disposing the result removes it.
    /// </summary>
    public IDisposable RegisterEventHandler<TEvent>(Func<TEvent, CancellationToken, Task> handler)
    {
        lock (eventHandlers)
        {
            if (!eventHandlers.TryGetValue(typeof(TEvent), out var handlers))
            {
                eventHandlers[typeof(TEvent)] = handlers = [];
            }

            handlers.Add(handler);
        }

        return new Registration(() =>
        {
            lock (eventHandlers) eventHandlers[typeof(TEvent)].Remove(handler);
        });
    }

    /// <summary>
    /// Runs every handler registered for <typeparamref name="TEvent"/>, one after the other.
    /// </summary>
    public async Task Publish<TEvent>(TEvent @event, CancellationToken cancellationToken = default)
    {
        Delegate[] handlers;
        lock (eventHandlers)
        {
            handlers = eventHandlers.TryGetValue(typeof(TEvent), out var list) ? [.. list] : [];
        }

        foreach (Func<TEvent, CancellationToken, Task> handler in handlers)
        {
            await handler(@event, cancellationToken).ConfigureAwait(false);
        }
    }

    private sealed class Registration(Action remove) : IDisposable
    {
        public void Dispose() => remove();
    }
}
