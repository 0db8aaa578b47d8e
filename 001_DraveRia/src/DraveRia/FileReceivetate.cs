namespace DraveRia
{
	/// <summary>
	/// The state for Receive Operation
	/// </summary>
	internal enum FileReceivetate {
	    /// <summary>
	    /// The stages are numbered in the order a transfer proceeds: start, header, body, trailer.
	    /// </summary>
	    kFileReceiveOperationStateStart = 0,
	    kFileReceiveOperationStateHeader = 1,
	    kFileReceiveOperationStateBody = 2,
	    kFileReceiveOperationStateTrailer = 3
	}
}
