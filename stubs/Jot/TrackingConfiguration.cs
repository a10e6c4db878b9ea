// Stand-in for Jot's TrackingConfiguration: Apply reads the tracked object's public properties back from its store, Persist writes them.
using Jot.Storage;

namespace Jot
{
    public class TrackingConfiguration
    {
        private readonly IStore _store;

        public TrackingConfiguration(object target, IStore store)
        {
            TargetObject = target;
            _store = store;
        }

        public object TargetObject { get; }

        public void Apply() => _store.Read(TargetObject);

        public void Persist() => _store.Write(TargetObject);
    }
}
