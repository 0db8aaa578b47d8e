/*
 * Handler for an incoming feature ID; its ref parameter lets it replace the bound feature.
 */
using NSS;

namespace NSSModel
{
    public delegate void FeatureIncomingEventHandler(object Sender, NSSFeature.FeatureID id, ref NSSFeature bindingFeature);   
}
