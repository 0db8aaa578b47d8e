/*
 * Plain data holder with six public string properties and no logic, defaults or validation of its
 * own.
 */
namespace DraveRia
{
    class ConfigData
    {
        public string productName { get; set; }
        public string vresion { get; set; }
        public string key { get; set; }
        public string uuid { get; set; }
        public string hw_param { get; set; }
        public string available_time { get; set; }
    }
}
