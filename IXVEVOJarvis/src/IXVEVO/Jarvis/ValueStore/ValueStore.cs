using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Jarvis.ValueStore
{
    /// <summary>
    /// Keys the app itself keeps in the value store.
    /// </summary>
    public enum ReservedValueStoreKey
    {
        UserProgramLevel,
        AppInstanceId,
        UcdeCorrelationId,
        SelectedPrinterUUID,
        SelectedPrinterModelNumber
    }

    public class PutKeyValueOption
    {
        public PutKeyValueOption(object key, string value)
        {
            Key = key;
            Value = value;
        }

        public object Key { get; }

        public string Value { get; }
    }

    /// <summary>
    /// The outcome for one key: success with the value it concerns, or failure.
    /// </summary>
    public class ValueStoreResult
    {
        private readonly string _value;

        public ValueStoreResult(bool isSuccess, string value)
        {
            IsSuccess = isSuccess;
            _value = value;
        }

        public bool IsSuccess { get; }

        public string GetSuccessValue() => _value;
    }

    /// <summary>
    /// Values the parts of the app share for the session, by key (a reserved key or a name).
    /// </summary>
    public class ValueStore
    {
        private readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

        public static ValueStore Shared { get; } = new ValueStore();

        /// <summary>
        /// Sets each value; the result holds the value put.
        /// </summary>
        public List<ValueStoreResult> Put(List<PutKeyValueOption> options) =>
            options.Select(o =>
            {
                _values[o.Key.ToString()] = o.Value;
                return new ValueStoreResult(true, o.Value);
            }).ToList();

        /// <summary>
        /// Removes each key; the result holds the value removed, or fails for a key not there.
        /// </summary>
        public List<ValueStoreResult> Remove(List<object> keys) =>
            keys.Select(k =>
            {
                string value;
                bool removed = _values.TryRemove(k.ToString(), out value);
                return new ValueStoreResult(removed, value);
            }).ToList();
    }

    /// <summary>
    /// The value store service of data collection; callers only create it.
    /// </summary>
    public class ValueStoreService
    {
    }
}
