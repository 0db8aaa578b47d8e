/*
 * Six feature states valued 0 to 5: Init, Preparing, Running, Suspend, Stopping, then None.
 */
using NSS;

namespace NSSModel
{
    public enum FeatureState
    {
        kNSSServer_FeatureState_Init,
        kNSSServer_FeatureState_Preparing,
        kNSSServer_FeatureState_Running,
        kNSSServer_FeatureState_Suspend,
        kNSSServer_FeatureState_Stopping,
        kNSSServer_FeatureState_None
    }
}
