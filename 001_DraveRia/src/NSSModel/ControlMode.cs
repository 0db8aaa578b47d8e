/*
 * Two control modes: basic (0) and conference control (1).
 */
namespace NSSModel
{
	public enum ControlMode {
		kNSSServer_Mode_Basic = 0,
		kNSSServer_Mode_ConferenceControl = 1
	}
}
