using System;

namespace NSSModel
{
	/// <summary>
	/// Old and new values are passed as int, so handlers must cast them back to the state enum they
	/// represent.
	/// </summary>
	public delegate void FeatureStatusChangedEventHandler(object theServer, int oldValue, int newValue);

	/// <summary>
	/// The feature is passed by ref, so a handler may replace the bound feature that the caller
	/// then uses.
	/// </summary>
	public delegate void FeatureIncomingEventHandler(object Sender, NSSFeature.FeatureID id, ref NSSFeature bindingFeature);

	public delegate void SetFeatureStoppedContextInGUIThread(String FeatureName, object hFeature);

	public delegate void SetFeatureSuspendContextInGUIThread(String FeatureName, object hFeature);



	/// <summary>
	/// The state of connection of this node and the server
	/// </summary>
	public enum ConnectionState {
		kNSSServer_In = 0,
		kNSSServer_Out = 1,
		kNSSServer_LoginProgress = 2,
		kNSSServer_LogoutProgress = 3
	}

	/// <summary>
	/// The state of NSSFeature object.
	/// </summary>
	public enum FeatureState
	{
		/// <summary>
		/// Without explicit values these number from zero, so reordering members changes stored or
		/// exchanged integers.
		/// </summary>
		kNSSServer_FeatureState_Init, // for created, but not open.
		kNSSServer_FeatureState_Preparing, // for openning feature
		kNSSServer_FeatureState_Running, // for feature running
		kNSSServer_FeatureState_Suspend,
		kNSSServer_FeatureState_Stopping, // for feature ending
		kNSSServer_FeatureState_None  // for unknow something
	}


}
