
/*
 * Callback that passes a feature's name, its handle and a string-keyed information dictionary.
 */
namespace NSSModel
{
    public delegate void SetFeatureRunningContextInGUIThread(string FeatureName, object hFeature, System.Collections.Generic.Dictionary<string, object> Info);
}
