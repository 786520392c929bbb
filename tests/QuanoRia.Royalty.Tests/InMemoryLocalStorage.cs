using System.Text.Json;
using Blazored.LocalStorage;

namespace QuanoRia.Royalty.Tests
{
    /// <summary>
    /// Local storage kept in a dictionary, stored as the browser one is: values as JSON, strings
    /// set "as string" raw.
    /// </summary>
    public class InMemoryLocalStorage : ILocalStorageService
    {
        public Dictionary<string, string> Items { get; } = new();

        public event EventHandler<ChangingEventArgs> Changing;
        public event EventHandler<ChangedEventArgs> Changed;

        public ValueTask ClearAsync(CancellationToken cancellationToken = default) { Items.Clear(); return default; }
        public ValueTask<bool> ContainKeyAsync(string key, CancellationToken cancellationToken = default) => new(Items.ContainsKey(key));
        public ValueTask<string> GetItemAsStringAsync(string key, CancellationToken cancellationToken = default) => new(Items.GetValueOrDefault(key));
        public ValueTask<string> KeyAsync(int index, CancellationToken cancellationToken = default) => new(Items.Keys.ElementAt(index));
        public ValueTask<IEnumerable<string>> KeysAsync(CancellationToken cancellationToken = default) => new(Items.Keys.ToList());
        public ValueTask<int> LengthAsync(CancellationToken cancellationToken = default) => new(Items.Count);
        public ValueTask RemoveItemAsync(string key, CancellationToken cancellationToken = default) { Items.Remove(key); return default; }
        public ValueTask RemoveItemsAsync(IEnumerable<string> keys, CancellationToken cancellationToken = default) { foreach (var key in keys) Items.Remove(key); return default; }
        public ValueTask SetItemAsStringAsync(string key, string data, CancellationToken cancellationToken = default) { Items[key] = data; return default; }
        public ValueTask SetItemAsync<T>(string key, T data, CancellationToken cancellationToken = default) { Items[key] = JsonSerializer.Serialize(data); return default; }

        public ValueTask<T> GetItemAsync<T>(string key, CancellationToken cancellationToken = default)
        {
            if (!Items.TryGetValue(key, out var value) || string.IsNullOrEmpty(value))
                return new(default(T));
            try
            {
                return new(JsonSerializer.Deserialize<T>(value));
            }
            catch (JsonException) when (typeof(T) == typeof(string))
            {
                return new((T)(object)value);
            }
        }
    }
}
