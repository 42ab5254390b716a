// Stand-in for the package EventAggregator.Blazor: the handler interface.
namespace EventAggregator.Blazor;

public interface IHandle<TMessage>
{
    Task HandleAsync(TMessage message);
}
