
/*
 * Holds static default credentials for LAN domain sign-in, readable without an instance.
 */
namespace NSSModel
{
    public class NSSDefaultSetting
    {
        public NSSDefaultSetting()
        {
        }
        public static string LanDomainUserName = "lanuser@mail.example";
        public static string LanDomainUserPassword = "<password>";
    }
}
