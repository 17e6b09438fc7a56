using System.Collections.Concurrent;

namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Process-wide store shared by every request; entries live until removed or cleared, and
    /// concurrent callers need no locking.
    /// </summary>
    public class GlobalCache
    {
        private static ConcurrentDictionary<string, string> _data = new ConcurrentDictionary<string, string>();
        
        // Set global variables
        public static void Set(string key, string value)
        {
            // Indexer assignment inserts or overwrites, so setting an existing key replaces its
            // value.
            _data[key] = value;
        }

        // Get global variables
        public static object Get(string key)
        {
            // A missing key leaves value null, so callers get null rather than an exception.
            _data.TryGetValue(key, out var value);
            return value;
        }
        
        // Delete a key from the cache
        public static bool Remove(string key)
        {
            return _data.TryRemove(key, out _);
        }

        // Check if a key exists in the cache
        public static bool ContainsKey(string key)
        {
            return _data.ContainsKey(key);
        }

        // Clear all cache entries
        public static void Clear()
        {
            _data.Clear();
        }
    }
}
