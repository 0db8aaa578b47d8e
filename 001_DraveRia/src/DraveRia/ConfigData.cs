/*
 * Holds six string settings as plain properties, each starting as null until a caller assigns a
 * value.
 */
namespace DraveRia
{
    class ConfigData
    {
        public string productName { get; set; } = null;
        public string vresion { get; set; } = null;
        public string key { get; set; } = null;
        public string uuid { get; set; } = null;
        public string hw_param { get; set; } = null;
        public string available_time { get; set; } = null;
    }
}
