/*
 * Serializes property names in camel case but leaves dictionary keys exactly as they are stored.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace LanvaTix.Data
{
    class CamelCaseExceptDictionaryResolver : CamelCasePropertyNamesContractResolver
    {
        protected override string ResolveDictionaryKey(string dictionaryKey)
        {
            return dictionaryKey;
        }
    }
}
