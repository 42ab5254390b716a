// Stand-in for the CMS framework (Elvavex): scoped event bus and the state change event.
using EventAggregator.Blazor;

namespace Elvavex.Web.EventBus;

public interface IScopedEventBus
{
    void Subscribe(object subscriber);
    void Unsubscribe(object subscriber);
    Task PublishAsync<TEvent>(TEvent message);
}

public class StateChangeEvent<T>(T value)
{
    public T Value { get; } = value;
}

public class ScopedEventBus : IScopedEventBus
{
    private readonly List<object> subscribers = new();

    public void Subscribe(object subscriber)
    {
        lock (subscribers) if (!subscribers.Contains(subscriber)) subscribers.Add(subscriber);
    }

    public void Unsubscribe(object subscriber)
    {
        lock (subscribers) subscribers.Remove(subscriber);
    }

    public async Task PublishAsync<TEvent>(TEvent message)
    {
        IHandle<TEvent>[] handlers;
        lock (subscribers) handlers = subscribers.OfType<IHandle<TEvent>>().ToArray();
        foreach (var h in handlers) await h.HandleAsync(message);
    }
}
