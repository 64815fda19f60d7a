using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PrintEngine.Common.Framework
{
    /// <summary>
    /// The service registry the libraries read: the app registers its implementations at start.
    /// </summary>
    public static class DI
    {
        public static Container Container { get; } = new Container();
    }

    public class Container
    {
        private readonly ConcurrentDictionary<Type, Func<object>> _factories = new ConcurrentDictionary<Type, Func<object>>();

        public void Register<TService>(Func<TService> factory) where TService : class
        {
            _factories[typeof(TService)] = factory;
        }

        /// <summary>
        /// Null when nothing is registered for the type.
        /// </summary>
        public object GetInstance(Type serviceType)
        {
            return _factories.TryGetValue(serviceType, out var factory) ? factory() : null;
        }
    }

    /// <summary>
    /// JSON (UTF-8) form of a message; members left null are not written.
    /// </summary>
    public abstract class JsonDataContractBase<T> where T : JsonDataContractBase<T>
    {
        /// <summary>
        /// Length of the packet header in front of the JSON: a 16-byte type guid and an Int32
        /// body length.
        /// </summary>
        public const int HeaderLength = 20;

        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Reads the JSON, after the packet header when hasHeader is true. Null when it isn't a
        /// message of this type.
        /// </summary>
        public static T DeserializeFromJson(byte[] json, bool hasHeader)
        {
            int offset = hasHeader ? HeaderLength : 0;
            try
            {
                return JsonSerializer.Deserialize<T>(new ReadOnlySpan<byte>(json, offset, json.Length - offset), _options);
            }
            catch (Exception ex) when (ex is JsonException || ex is ArgumentException)
            {
                return null;
            }
        }

        public byte[] SerializeToJson() => JsonSerializer.SerializeToUtf8Bytes((T)this, _options);
    }
}
