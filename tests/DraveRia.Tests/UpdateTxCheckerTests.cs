using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DraveRia.Tests
{
    // PairingWindow sends the firmware and the pairing data to the dongle through UpdateTxChecker,
    // which reports on its own thread. The pairing service here has no dongle attached, so every
    // send is refused by the device and must end in onError with the task's type.
    public class UpdateTxCheckerTests
    {
        class Outcome : UpdateTxChecker.Callbacks
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public bool Finished;
            public UpdateTxChecker.UpdateResult Code;
            public UpdateTxChecker.SendingDataType Type;

            public void onFinish(UpdateTxChecker.SendingDataType type)
            {
                Finished = true;
                Type = type;
                Done.Set();
            }

            public void onError(UpdateTxChecker.UpdateResult code, UpdateTxChecker.SendingDataType type)
            {
                Code = code;
                Type = type;
                Done.Set();
            }

            public void Is(UpdateTxChecker.UpdateResult code, UpdateTxChecker.SendingDataType type)
            {
                Assert.True(Done.WaitOne(5000), "no callback");
                Assert.False(Finished);
                Assert.Equal(code, Code);
                Assert.Equal(type, Type);
            }
        }

        class HeldSend : UpdateTxChecker.Callbacks
        {
            public readonly ManualResetEvent Reporting = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);

            public void onFinish(UpdateTxChecker.SendingDataType type)
            {
                Reporting.Set();
                Release.WaitOne();
            }

            public void onError(UpdateTxChecker.UpdateResult code, UpdateTxChecker.SendingDataType type)
            {
                onFinish(type);
            }
        }

        // The settings windows check for the HID device while a send may still run; the check
        // must not take the controller from under that send.
        [Fact]
        public void DeviceCheckWaitsForTheRunningSend()
        {
            HeldSend send = new HeldSend();
            UpdateTxChecker.checkForSendFWTask(send, "");
            Assert.True(send.Reporting.WaitOne(5000), "no callback");

            Task<bool> check = Task.Run(() => UpdateTxChecker.checkForHIDDevice());
            Assert.False(check.Wait(300));
            send.Release.Set();
            Assert.True(check.Wait(5000));
        }

        [Fact]
        public void FirmwareTheDeviceRefusesIsASendError()
        {
            Outcome outcome = new Outcome();
            UpdateTxChecker.checkForSendFWTask(outcome, "/tmp/dongle_fw.bin");
            outcome.Is(UpdateTxChecker.UpdateResult.kPS_ServiceSendError, UpdateTxChecker.SendingDataType.kPS_FWD);
        }

        // The router password and the IP address may be empty: the pairing still goes to the device.
        [Fact]
        public void PairingTheDeviceRefusesIsASendError()
        {
            Outcome outcome = new Outcome();
            UpdateTxChecker.checkForSendPairingTask(outcome, "Room 4", "CT1000TX", "", null);
            outcome.Is(UpdateTxChecker.UpdateResult.kPS_ServiceSendError, UpdateTxChecker.SendingDataType.kPS_PD);
        }

        [Fact]
        public void MissingFirmwarePathOrRouterNameIsAParameterError()
        {
            Outcome firmware = new Outcome();
            UpdateTxChecker.checkForSendFWTask(firmware, "");
            firmware.Is(UpdateTxChecker.UpdateResult.kPS_ParameterError, UpdateTxChecker.SendingDataType.kPS_FWD);

            Outcome pairing = new Outcome();
            UpdateTxChecker.checkForSendPairingTask(pairing, "Room 4", "", "1234567890", null);
            pairing.Is(UpdateTxChecker.UpdateResult.kPS_ParameterError, UpdateTxChecker.SendingDataType.kPS_PD);
        }
    }
}
