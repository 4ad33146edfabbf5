/*
 * Converts between JSON and T with Newtonsoft.Json while swallowing errors: Parse gives default(T)
 * for null, empty or malformed JSON, and Stringify gives null when serialization throws.
 */
using Newtonsoft.Json;

namespace TaldaRen
{
    public class Parser<T>
    {
        public T Parse(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                return default(T);
            }
        }

        public string Stringify(T t)
        {
            try
            {
                return JsonConvert.SerializeObject(t);
            }
            catch
            {
                return null;
            }
        }
    }
}
