/*
 * Callback that passes a suspended feature's name and handle, without an information dictionary.
 */
using NSS;

namespace NSSModel
{
	public delegate void SetFeatureSuspendContextInGUIThread(string FeatureName, object hFeature);
}
