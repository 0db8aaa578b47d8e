/*
 * Callback that reports a status change on a server, passing the old and new integer values.
 */
using NSS;

namespace NSSModel
{
    public delegate void FeatureStatusChangedEventHandler(object theServer, int oldValue, int newValue);
}
