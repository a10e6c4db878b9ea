// Stand-in for FriendlyFilterPlatform (a Windows Filtering Platform wrapper): FFPManager keeps its engine state and its
// filters in memory instead of the system's filter engine. As WFP filters are system-wide, the state belongs to the
// provider GUID: a second FFPManager for the same provider sees the same engine and filters.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FriendlyFilterPlatform
{
    public class FFPManager
    {
        private static readonly Dictionary<string, Engine> Engines = new Dictionary<string, Engine>();

        private readonly Engine _engine;

        public FFPManager(string providerName, string description, string providerGuid)
        {
            lock (Engines)
            {
                if (!Engines.TryGetValue(providerGuid, out _engine))
                {
                    Engines[providerGuid] = _engine = new Engine();
                }
            }
        }

        // A copy of the filters now installed.
        public List<FFPFilter> CurrentFilters
        {
            get { lock (_engine) return _engine.Filters.ToList(); }
        }

        public void InstallEngine(int maxFilters)
        {
            lock (_engine)
            {
                _engine.Installed = true;
                _engine.MaxFilters = maxFilters;
            }
        }

        public void RemoveEngine()
        {
            lock (_engine)
            {
                _engine.Filters.Clear();
                _engine.Installed = false;
            }
        }

        public void AddFilter(FFPFilter filter)
        {
            lock (_engine)
            {
                if (!_engine.Installed)
                {
                    throw new InvalidOperationException("The filter engine is not installed.");
                }

                if (_engine.Filters.Count >= _engine.MaxFilters)
                {
                    throw new InvalidOperationException("The filter engine holds its maximum of " + _engine.MaxFilters + " filters.");
                }

                _engine.Filters.Add(filter);
            }
        }

        public void RemoveFilterList(List<FFPFilter> filters)
        {
            lock (_engine)
            {
                _engine.Filters.RemoveAll(filters.Contains);
            }
        }

        public void ClearFilters()
        {
            lock (_engine)
            {
                _engine.Filters.Clear();
            }
        }

        private class Engine
        {
            public bool Installed;
            public int MaxFilters;
            public readonly List<FFPFilter> Filters = new List<FFPFilter>();
        }
    }
}
