// Stand-in for Jot's StateTracker: hands out a TrackingConfiguration per tracked object, stored through its StoreFactory.
using Jot.Storage;

namespace Jot
{
    public class StateTracker
    {
        public IStoreFactory StoreFactory { get; set; }

        public TrackingConfiguration Configure(object target)
        {
            return new TrackingConfiguration(target, StoreFactory.CreateStore(target.GetType().Name));
        }
    }
}
