// Stand-in for Jot's StateTracker: hands out a TrackingConfiguration per tracked object, stored through its StoreFactory,
// and persists every tracked object when the program ends (the client changes the saved login on logout and token refresh).
using System;
using System.Collections.Generic;
using Jot.Storage;

namespace Jot
{
    public class StateTracker
    {
        private readonly List<TrackingConfiguration> _configurations = new List<TrackingConfiguration>();

        public StateTracker()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => _configurations.ForEach(x => x.Persist());
        }

        public IStoreFactory StoreFactory { get; set; }

        public TrackingConfiguration Configure(object target)
        {
            var configuration = new TrackingConfiguration(target, StoreFactory.CreateStore(target.GetType().Name));
            _configurations.Add(configuration);
            return configuration;
        }
    }
}
