/*
 * Lists four server connection states: in, out, and login or logout in progress.
 */
using NSS;

namespace NSSModel
{
    public enum ConnectionState
    {
        kNSSServer_In,
        kNSSServer_Out,
        kNSSServer_LoginProgress,
        kNSSServer_LogoutProgress
    }
}
