// Stand-in for the maker's framework library ZENMETRA.Common: not the real one.
namespace ZENMETRA.Common.Utils.Serialization
{
    using Newtonsoft.Json;

    /// <summary>
    /// JSON serializers handed on to Newtonsoft.Json.
    /// </summary>
    public static class NSerializer
    {
        public static readonly NJsonSerializer JSONSimple = new NJsonSerializer(new JsonSerializerSettings());

        /// <summary>
        /// Leaves null values out.
        /// </summary>
        public static readonly NJsonSerializer JSONLight = new NJsonSerializer(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
    }

    public class NJsonSerializer
    {
        private readonly JsonSerializerSettings settings;

        public NJsonSerializer(JsonSerializerSettings settings)
        {
            this.settings = settings;
        }

        public string Serialize<T>(T value)
        {
            return JsonConvert.SerializeObject(value, typeof(T), settings);
        }

        public T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
