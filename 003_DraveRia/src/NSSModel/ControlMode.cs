/*
 * Two server control modes, basic and conference control, valued 0 and 1.
 */
using NSS;

namespace NSSModel
{
    public enum ControlMode
    {
        kNSSServer_Mode_Basic,
        kNSSServer_Mode_ConferenceControl
    }
}
