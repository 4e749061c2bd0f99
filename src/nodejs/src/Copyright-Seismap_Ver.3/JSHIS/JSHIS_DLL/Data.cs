/*
 * One entry of a JSON array, binding keys cd and nm to Code and Name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;


namespace JSHIS_DLL
{
    class Data
    {
        [JsonPropertyName("cd")]
        public string Code { get; set; }
        [JsonPropertyName("nm")]
        public string Name { get; set; }
    }
}
