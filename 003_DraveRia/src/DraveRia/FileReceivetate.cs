/*
 * Defines four file-receive operation states, with Start at 0 and Header, Body and Trailer
 * numbered 1 to 3.
 */
#region Using Directives


#endregion

namespace DraveRia
{
    #region UI Status Enums

    enum FileReceivetate
    {
        kFileReceiveOperationStateStart = 0,
        kFileReceiveOperationStateHeader,
        kFileReceiveOperationStateBody,
        kFileReceiveOperationStateTrailer
    }

    #endregion
}
