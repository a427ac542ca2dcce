/*
 * Tracks named effects that stay active while at least one source holds them. The manager maps
 * each counter key to an EffectCounter and creates the counter on the first SetStatus call for
 * that key. Each counter is a set of source keys, so activating the same source twice counts once.
 * The effect ends only when every source has been deactivated.
 */
namespace plugin_command_manager.Commands.Services
{
    using System.Collections.Generic;
    
    public sealed class EffectCounterManager
    {
        private readonly Dictionary<string, EffectCounter> countersStorage = new Dictionary<string, EffectCounter>();
     
        public void SetStatus(string counterKey, string sourceKey, bool isActive)
        {
            var isFound = this.countersStorage.TryGetValue(counterKey, out var counter);
            if (!isFound)
            {
                // The counter is created even when isActive is false, which leaves an empty entry
                // that reports inactive and size 0 until Reset removes it.
                counter = new EffectCounter();
                this.countersStorage[counterKey] = counter;
            }

            counter.SetStatus(sourceKey, isActive);
        }

        public bool IsEffectActive(string counterKey)
        {
            var isFound = this.countersStorage.TryGetValue(counterKey, out var counter);
            var result = isFound && counter.IsEffectActive;
            return result; 
        }

        public bool SetAndGetStatus(string counterKey, string sourceKey, bool isActive)
        {
            this.SetStatus(counterKey, sourceKey, isActive);
            return this.IsEffectActive(counterKey);
        }

        /// <summary>
        /// Removing the entry drops every source at once, and an unknown key is ignored.
        /// </summary>
        public void Reset(string counterKey)
        {
            this.countersStorage.Remove(counterKey);
            
        }

        public void ResetAll()
        {
            this.countersStorage.Clear();
        }

        public int GetCounterSize(string counterKey)
        {
            var isFound = this.countersStorage.TryGetValue(counterKey, out var counter);
            var result = isFound ? counter.Size : 0;
            return result;
        }
    }
    
    public sealed class EffectCounter
    {
        private readonly HashSet<string> counter = new HashSet<string>();

        public void SetStatus(string key, bool isActive)
        {
            if (isActive)
            {
                counter.Add(key);
            }
            else
            {
                counter.Remove(key);
            }
        }

        public int Size => counter.Count;

        public bool IsEffectActive => this.Size > 0;

        /// <summary>
        /// Example: with sources A and B active, setting B to false returns true, and then setting
        /// A to false returns false.
        /// </summary>
        public bool SetAndGetStatus(string key, bool isActive)
        {
            this.SetStatus(key, isActive);
            return this.IsEffectActive;
        }
    }
}
