namespace NSSModel
{
    /// <summary>
    /// Base for a session feature. Subclasses override the hooks below, and every instance binds to
    /// the default server when it is constructed.
    /// </summary>
    public class NSSFeature
    {
        public enum FeatureID
        {
            kNSSServer_Feature_None = 0,
            kNSSServer_Feature_ScreenMirror = 1,
            kNSSServer_Feature_Cam = 2
        };

        public FeatureID m_FeatureID;
        public NSSServer m_nSSServer;

        // Static Method
        public static uint TranslateFeatureID(FeatureID id)
        {
            // The wire value equals the enum value. Any value outside the enum maps to 0, the same
            // as None.
            switch (id)
            {
                case FeatureID.kNSSServer_Feature_None: return 0;
                case FeatureID.kNSSServer_Feature_ScreenMirror: return 1;
                case FeatureID.kNSSServer_Feature_Cam: return 2;
                default: return 0;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match. Any other name, including null, gives None.
        /// </summary>
        public static FeatureID TranslateFeatureName(string FeatureName)
        {
            if(FeatureName == "PM_Feature_Desktop")
                return FeatureID.kNSSServer_Feature_ScreenMirror;
            else if( FeatureName == "PM_Feature_Cam")
                return FeatureID.kNSSServer_Feature_Cam;
            else
                return FeatureID.kNSSServer_Feature_None;
        }

        public NSSFeature(FeatureID id)
        {
            m_FeatureID = id;
            m_nSSServer = NSSServer.GetDefaultNSSServer();
        }

        // Virtual Method
        public virtual void OnFeatureStart()
        {
            // Before Feature Start ( joiner request ), we may prepare some resource 
        }
        public virtual void OnFeatureDidStart()
        {
            // Feature Start!!
        }
        public virtual void OnFeatureRestart()
        {
            // Before Feature Restart ( joiner request ), we may prepare some resource 
        }
        public virtual void OnFeatureDidRestart()
        {
            // Feature restart, current feature is already stopped, and being started!!
        }
        public virtual void OnFeatureStop()
        {
            // Before Feature Stopped ( joiner request ), we may reset some setting 
        }
        public virtual void OnFeatureDidStop()
        {
            // Feature Stopped!!
        }
    }
}
