// Stand-in for the licence server client (the validator that checks this copy's licence with the
// licence server and unregisters it). No licence server client can be had here, so it always
// refuses: Examinate answers VerifyResult.Failed and UnregProduct answers UNREG_FAILED.
namespace Validator
{
    public enum VerifyResult
    {
        OK,
        OKNoValid,
        PartlyPass,
        RemoteOK,
        ReloadAppParamsOK,
        RemoteRevokedOK,
        RemoteRevokedAppOK,
        MaxAppLicenseHit,
        MaxLicenseHit,
        OnlyAppPassed,
        Failed,
        CheckinIDFailed,
        VerifyKeyFailed,
        MACFailed,
        ProductEditionFailed,
        ProductVersionFailed,
        ProductMajorVersionFailed,
        ProductMinorVersionFailed,
        UTCFailed,
        DaysExpired,
        CancelClicked,
    }

    // Both callers check for UNREG_SUCCESS.
    public enum unregResultParam
    {
        UNREG_SUCCESS = 0,
        UNREG_FAILED = 1,
    }

    public class JsonAppParam
    {
        public class AppParameters
        {
            public string airplay;
        }
    }

    public static class Examination
    {
        // Always a refusal, with no application parameters.
        public static VerifyResult Examinate(out string jsonAppPara, out string message)
        {
            jsonAppPara = string.Empty;
            message = "The licence could not be verified: no licence server client is available.";
            return VerifyResult.Failed;
        }

        // Always a failure: nothing is unregistered.
        public static unregResultParam UnregProduct()
        {
            return unregResultParam.UNREG_FAILED;
        }
    }
}
