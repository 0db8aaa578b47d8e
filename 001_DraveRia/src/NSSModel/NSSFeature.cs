/*
 * Pairs a feature identifier with the default NSSServer fetched at construction, and converts
 * between feature names, enum values and unsigned codes. Its lifecycle hooks do nothing here, so
 * derived classes can override only the phases they need.
 */
namespace NSSModel
{
    public class NSSFeature
    {
        public NSSFeature.FeatureID m_FeatureID;
        public NSSServer m_nSSServer;

        /// <summary>
        /// The returned codes match the enum's numeric values. Any value outside the three named
        /// members, such as (FeatureID)7, falls to the default case and returns 0, the same as
        /// None.
        /// </summary>
        public static uint TranslateFeatureID(NSSFeature.FeatureID id)
        {
            NSSFeature.FeatureID featureId = id;

            switch (featureId)
            {
                case NSSFeature.FeatureID.kNSSServer_Feature_None:
                    return 0;
                case NSSFeature.FeatureID.kNSSServer_Feature_ScreenMirror:
                    return 1;
                case NSSFeature.FeatureID.kNSSServer_Feature_Cam:
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Comparison is exact and case-sensitive, so "pm_feature_cam" or null yields None.
        /// </summary>
        public static NSSFeature.FeatureID TranslateFeatureName(string FeatureName)
        {
            if (FeatureName == "PM_Feature_Desktop")
            {
                return NSSFeature.FeatureID.kNSSServer_Feature_ScreenMirror;
            }

            if (FeatureName == "PM_Feature_Cam")
            {
                return NSSFeature.FeatureID.kNSSServer_Feature_Cam;
            }

            return NSSFeature.FeatureID.kNSSServer_Feature_None;
        }

        public NSSFeature(NSSFeature.FeatureID id)
        {
            this.m_FeatureID = id;
            // The server reference is fetched once here and kept for the instance's lifetime.
            this.m_nSSServer = NSSServer.GetDefaultNSSServer();
        }

        public virtual void OnFeatureStart()
        {
        }

        public virtual void OnFeatureDidStart()
        {
        }

        public virtual void OnFeatureRestart()
        {
        }

        public virtual void OnFeatureDidRestart()
        {
        }

        public virtual void OnFeatureStop()
        {
        }

        public virtual void OnFeatureDidStop()
        {
        }

        public enum FeatureID
        {
            kNSSServer_Feature_None = 0,
            kNSSServer_Feature_ScreenMirror = 1,
            kNSSServer_Feature_Cam = 2,
        }
    }
}
