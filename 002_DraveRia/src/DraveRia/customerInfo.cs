/*
 * Holds static product-name and label strings, and the About window uses m_NssProductionName as
 * its fallback title.
 */
namespace DraveRia
{
    class CustomerInfo
    {
        public static string m_NssProductionName = "QuateRen Receiver";
        public static string m_PriorityName = "";
        public static string m_ProductionName = "AutoProject Key";
        public static string m_DriveLabel = "AutoProject";
    }
}
