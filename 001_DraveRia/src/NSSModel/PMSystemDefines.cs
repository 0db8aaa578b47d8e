namespace NSSModel
{
    /// <summary>
    /// 这个类是本系统定义的宏，或者常量，用于系统内共享的数据和宏定义
    /// </summary>
    class PMSystemDefines
    {
        /// <summary>
        /// 域名服务器的状态改变时的通知
        /// </summary>
        public static string PM_NOTIFICATION_DOMAIN_STATUS_CHANGE = "PM_Notification_Domain_Status_Changed";
        /// <summary>
        /// 启动了域名服务器的消息定义
        /// </summary>
        public static string PM_LIVEDOMAIN_LAN = "LiveDomain_Lan";
        /// <summary>
        /// 场景服务器的通知
        /// </summary>
        public static string PM_NOTIFICATION_JINGLEDOMAIN_STATUS_CHANGE = "PM_Notification_JingleDomain_Status_Changed";
        /// <summary>
        /// 场景服务器的消息定义
        /// </summary>
        public static string PM_LIVEDOMAIN_JINGLE = "LiveDomain_Jingle";

        /// <summary>
        /// Belongings状态改变的通知定义
        /// </summary>
        public static string PM_NOTIFICATION_BELONGINGS_SCAN_STATUS = "PM_Notification_Belongings_Scan_Status";

        /// <summary>
        /// 日志参数，配置文件中指定的Log的存储文件
        /// </summary>
        public static string PM_PLAYER_CONFIG_LOGFILE = "PM_Player_Config_LogFile";
    }
}
