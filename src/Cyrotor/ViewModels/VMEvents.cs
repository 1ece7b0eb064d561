/*
 * Prism event-aggregator events and their payloads: VMAppContextSet carries an arbitrary context
 * object with optional info text, and VMNavRequest carries a navigation target with optional
 * parameters; these default to empty text and null.
 */
using Prism.Events;

namespace Cyrotor.ViewModels {
    public class VMAppContextArgs {
        public string _eventInfo;
        public object _context;

        public VMAppContextArgs(object context, string eventInfo = "") {
            _eventInfo = eventInfo;
            _context = context;
        }
    }

    public class VMAppContextSet : PubSubEvent<VMAppContextArgs> {
    }

    public class VMNavRequest : PubSubEvent<NavRequestEventArgs> {
    }

    public class NavRequestEventArgs {
        public string _target;
        public object _parameters;

        public NavRequestEventArgs(string target, object parameters = null) {
            _target = target;
            _parameters = parameters;
        }
    }
}
