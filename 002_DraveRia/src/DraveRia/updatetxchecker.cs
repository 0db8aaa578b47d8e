/*
 * Runs device jobs on a background thread through one shared RtspPairingServiceWinManaged
 * controller: a firmware update, a network pairing, and a pairing written to USB EEPROM, each
 * reported through Callbacks. Every entry point first calls cancelTask, which waits for the
 * previous worker, releases the old controller and creates a new one, so only one job and one
 * controller exist at a time. Each job creates the service, runs its steps in order and stops at
 * the first failing step. It then calls onFinish, or onError with the code of the step that
 * failed. checkForHIDDevice does the same setup synchronously, and stopTaskComponent stops the
 * current controller.
 */
using System;
using System.Threading;
using PeerMedia;

namespace DraveRia
{
    public class UpdateTxChecker
    {
        public enum UpdateResult
        {
            /// <summary>
            /// kPS_Finish is only the initial value; every failure path in the three jobs
            /// overwrites it before onError is called.
            /// </summary>
            kPS_Finish = 0,
            kPS_ParameterError,
            kPS_ServiceError,
            kPS_ServiceSendError,
        }

        public enum SendingDataType
        {
            /// <summary>
            /// Tags which job a callback belongs to: the firmware job passes kPS_FWD, network
            /// pairing passes kPS_PD, and USB pairing passes kPS_PUD.
            /// </summary>
            kPS_FWD = 0,
            kPS_PD = 1,
            kPS_PUD = 2,
        }
        /// <summary>
        /// Exactly one of the two methods runs per started job, on the worker thread and not on the
        /// caller's thread.
        /// </summary>
        public interface Callbacks
        {
            void onFinish(SendingDataType type);
            void onError(UpdateResult code, SendingDataType type);
        }
        /// <summary>
        /// Static state shared by all callers in the process; cancelTask is the only code that
        /// replaces either field.
        /// </summary>
        private static Thread workingThread = null;
        private static RtspPairingServiceWinManaged controller = null;
        public static void checkForSendFWTask(Callbacks callback, string path)
        {
            System.Console.WriteLine("checkForSendFWTask - begin");
            // Must run before the thread is created, since the lambda reads the static controller
            // only when it runs and needs the fresh instance.
            cancelTask();
            // Both values are captured locals, so every call has its own result state.
            bool successFlag = false;
            UpdateResult returnCode = UpdateResult.kPS_Finish;
            workingThread = new Thread(() =>
            {
                System.Console.WriteLine("qoo1.1");
                // A null or empty path goes straight to onError with kPS_ParameterError, without
                // touching the controller.
                if (path == "" || path == null)
                {
                    System.Console.WriteLine("qoo1.2");
                    returnCode = UpdateResult.kPS_ParameterError;
                }
                else
                {
                    System.Console.WriteLine("qoo1.3");
                    successFlag = controller.CreateServiceW();
                    if (!successFlag)
                    {
                        System.Console.WriteLine("qoo1.4");
                        returnCode = UpdateResult.kPS_ServiceError;
                    }
                    else
                    {
                        System.Console.WriteLine("qoo1.5");
                        successFlag = controller.StartFwUpdate(path);
                        if (!successFlag)
                        {
                            System.Console.WriteLine("qoo1.6");
                            returnCode = UpdateResult.kPS_ServiceSendError;
                        }

                    }
                }

                System.Console.WriteLine("qoo1.7");
                // Success requires every step to have returned true.
                if (successFlag == true)
                {
                    callback.onFinish(SendingDataType.kPS_FWD);
                }
                else
                {
                    callback.onError(returnCode, SendingDataType.kPS_FWD);
                }
            });
            workingThread.Start();
            System.Console.WriteLine("checkForSendFWTask - end");
        }

        public static void checkForSendPairingTask(Callbacks callback, string device_name, string router_name, string router_pwd, string ip_address)
        {
            System.Console.WriteLine("checkForSendPairingTask - begin");
            cancelTask();
            bool successFlag = false;
            UpdateResult returnCode = UpdateResult.kPS_Finish;
            workingThread = new Thread(() =>
            {
                // Only device_name and router_name are checked; router_pwd and ip_address are
                // passed on as given, even if empty or null.
                if (router_name == "" || router_name == null || device_name == "" || device_name == null)
                {
                    returnCode = UpdateResult.kPS_ParameterError;
                }
                else
                {
                    successFlag = controller.CreateServiceW();
                    if (!successFlag)
                    {
                        returnCode = UpdateResult.kPS_ServiceError;
                    }
                    else
                    {
                        successFlag = controller.StartServiceW(device_name, router_name, router_pwd, ip_address);
                        if (!successFlag)
                        {
                            returnCode = UpdateResult.kPS_ServiceSendError;
                        }
                    }
                }
                if (successFlag == true)
                {
                    callback.onFinish(SendingDataType.kPS_PD);
                }
                else
                {
                    callback.onError(returnCode, SendingDataType.kPS_PD);
                }
            });
            workingThread.Start();
            System.Console.WriteLine("checkForSendPairingTask - end");
        }

        /// <summary>
        /// Waits for a running worker to finish before the controller is released and replaced.
        /// </summary>
        private static void cancelTask()
        {
            if (workingThread != null)
            {
                // The Join is skipped when cancelTask runs on the worker itself, for example when
                // a callback starts a new job, because joining its own thread would never return.
                if (workingThread != Thread.CurrentThread)
                {
                    workingThread.Join();
                }
                workingThread = null;
            }
            if (controller != null)
            {
                controller.ReleaseService();
                controller = null;
            }
            // A new controller is created on every call, even when none existed before.
            controller = RtspPairingServiceWinManaged.defaultRtspPairingServiceWin();
        }

        public static void stopTaskComponent()
        {
            // Stops the current controller but neither waits for the worker nor releases the
            // controller; the next cancelTask does that.
            if (controller != null)
            {
                controller.StopService();
                controller.USBStop();
            }
        }

        /// <summary>
        /// Synchronous, unlike the send tasks, and waits for a running task before replacing its controller.
        /// </summary>
        public static bool checkForHIDDevice()
        {
            bool flag = false;
            cancelTask();
            // Once this returns, the controller stays created, and USB-initialised if that step
            // succeeded, until the next cancelTask.
            flag = controller.CreateServiceW();
            if (flag == true)
            {
                flag = controller.USBInit();
            }
            return flag;
        }

        public static bool checkForSendPairingToUSBTask(Callbacks callback, PairingWindow.USBData device_name, PairingWindow.USBData router_name, PairingWindow.USBData router_pwd, PairingWindow.USBData ip_address)
        {
            cancelTask();
            bool successFlag = false;
            UpdateResult returnCode = UpdateResult.kPS_Finish;
            workingThread = new Thread(() =>
            {
                // The arguments are not checked; a null USBData throws inside the worker when it
                // is dereferenced, and no callback runs.
                successFlag = controller.CreateServiceW();
                if (!successFlag)
                {
                    returnCode = UpdateResult.kPS_ServiceError;
                }
                else
                {
                    successFlag = controller.USBInit();
                    if (!successFlag)
                    {
                        returnCode = UpdateResult.kPS_ServiceError;
                    }
                    else
                    {
                        // The four writes run in a fixed order: device name, router name,
                        // password, then IP address. Each write passes the length of its ASCII
                        // string, and a failed write skips all later ones.
                        successFlag = controller.WriteDataToEEPROM(device_name.addressesString, device_name.toAsciiString, device_name.toAsciiString.Length);
                        System.Console.WriteLine("20180905 -1 result = " + successFlag);
                        if (!successFlag)
                        {
                            returnCode = UpdateResult.kPS_ServiceSendError;
                        }
                        else
                        {
                            successFlag = controller.WriteDataToEEPROM(router_name.addressesString, router_name.toAsciiString, router_name.toAsciiString.Length);
                            System.Console.WriteLine("20180905 -2 result = " + successFlag);
                            if (!successFlag)
                            {
                                returnCode = UpdateResult.kPS_ServiceSendError;
                            }
                            else
                            {
                                successFlag = controller.WriteDataToEEPROM(router_pwd.addressesString, router_pwd.toAsciiString, router_pwd.toAsciiString.Length);
                                System.Console.WriteLine("20180905 -3 result = " + successFlag);
                                if (!successFlag)
                                {
                                    returnCode = UpdateResult.kPS_ServiceSendError;
                                }
                                else
                                {
                                    successFlag = controller.WriteDataToEEPROM(ip_address.addressesString, ip_address.toAsciiString, ip_address.toAsciiString.Length);
                                    System.Console.WriteLine("20180905 -3 result = " + successFlag);
                                    if (!successFlag)
                                    {
                                        returnCode = UpdateResult.kPS_ServiceSendError;
                                    }
                                }
                            }
                        }
                    }
                }
                if (successFlag == true)
                {
                    callback.onFinish(SendingDataType.kPS_PUD);
                }
                else
                {
                    callback.onError(returnCode, SendingDataType.kPS_PUD);
                }
            });
            workingThread.Start();
            // Every call returns false; the real outcome arrives only through the callback.
            return false;
        }

    }
}
