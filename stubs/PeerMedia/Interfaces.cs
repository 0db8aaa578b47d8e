// Stand-in for the PeerMedia media engine's managed wrapper (a renderer, device and network server
// that cannot be had here): the interfaces the program implements and the delegates it hands to the
// engine. Their signatures are those of the program's implementations and method groups.
using System;
using System.Collections.Generic;

namespace PeerMedia
{
    public delegate void PBCReturnHandler(Dictionary<string, object> InData, Dictionary<string, object> OutData);
    public delegate void JobEventHandler(Dictionary<string, object> InData, Dictionary<string, object> OutData);
    public delegate void NSIWReturnHandler(Dictionary<string, object> InData, Dictionary<string, object> OutData);
    public delegate void CommandHandler(Dictionary<string, object> InData, Dictionary<string, object> OutData);
    public delegate void DataHandler(Dictionary<string, object> Data);
    public delegate void NotificationHandler(Dictionary<string, object> Data);
    public delegate void ExecRequestHandler(OperationManaged Operation, bool bWait);

    public interface IPMOperationExecutor
    {
        bool ExecOperation(OperationManaged Operation, bool bWait);
        bool ExecSelfOperation(string OperationName, Dictionary<string, object> InData, Dictionary<string, object> OutData);
        bool RemoveOperation(uint BindindID);
        bool SetOperation(OperationManaged Operation, uint BindindID);
    }

    public interface IPMGUIDisplayViewController
    {
        bool AcquireDisplayView(int ViewID, ref object ViewHandle);
        bool ChangeAppearance(int ViewID, Dictionary<string, object> Info);
        bool ChangeDisplayMode(int NewModeID);
        void ReleaseDisplayView(int ViewID);
        int GetDisplayMode();
    }

    public interface IPMJobImpl
    {
        void DoJob(Dictionary<string, object> JobParameters);
        void OnControl(Dictionary<string, object> InData, Dictionary<string, object> OutData);
        void OnTimeOut(uint cms);
    }

    public interface IPMJobDelegate
    {
        bool OnNewJob(string JobName, PMJobManaged Job);
    }

    public interface IPMConferenceObserver
    {
        void OnStatusChange(uint Status, Dictionary<string, object> DetailInfo);
    }

    public interface IPMPBCGUIDelegate
    {
        bool CanFeatureStart(string FeatureName);
        void BeforeFeatureStart(string FeatureName, object FeatureHandle);
        void OnFeatureStatusChanged(string FeatureName, object FeatureHandle, int State, Dictionary<string, object> Info);
        void OnPBCStatusChanged(object PBCHandle, int State, Dictionary<string, object> Info);
    }

    public interface IInformWall
    {
        IntPtr GetWallWindowHandle();
        NSRectManaged GetWallRect();
        void LayoutDidChanged(int type);
        void ViewAcquired(NSInformViewInformManaged viewInform);
        void ViewRelease(NSInformViewInformManaged viewInform);
        void ViewAppearanceChanged(NSInformViewInformManaged viewInform);
    }
}
