/*
 * Callback that passes a stopped feature's name and handle, without an information dictionary.
 */
using NSS;

namespace NSSModel
{
    public delegate void SetFeatureStoppedContextInGUIThread(string FeatureName, object hFeature);
}
