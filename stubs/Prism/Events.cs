// Stand-in for Prism.Events (Prism is not served here): the types that the project's files name.
namespace Prism.Events
{
    public interface IEventAggregator
    {
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
    }
}
