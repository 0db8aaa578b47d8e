/*
 * Checks for and reads the encrypted settings file Config.dat in InitWindow.SettingFolder.
 * LoadConfig passes the file text through Encryption.VerifyFile and then Encryption.DecryptFile,
 * and deserializes the resulting JSON into a ConfigData.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;
using NSSModel;

namespace DraveRia
{
    class ConfigSetting
    {
        // 설정값 확인
        public static bool CheckConfig()
        {
            string fileName = "Config.dat";
            string filePath = Path.Combine(InitWindow.SettingFolder, fileName);
            // Only existence is tested here, so a true result does not promise that LoadConfig
            // will succeed, because LoadConfig checks the content separately.
            if (File.Exists(filePath))
            {
                return true;
            }
            return false;
        }

        // 설정값 불러오기
        public static ConfigData LoadConfig()
        {
            string fileName = "Config.dat";
            string filePath = Path.Combine(InitWindow.SettingFolder, fileName);
            // 파일이 존재하지 않을 시 종료
            if (File.Exists(filePath))
            {
                // config.dat 파일 읽기
                string readData;
                using (StreamReader sr = new StreamReader(filePath, Encoding.UTF8))
                {
                    readData = sr.ReadToEnd();
                }
                // A file whose leading hash does not match its body yields null, the same result
                // as a missing file, so callers cannot tell the two cases apart.
                if (Encryption.VerifyFile(readData))
                {
                    // 파일 복호화
                    string decryptData = Encryption.DecryptFile(readData);
                    // ConfigData 클래스 형식으로 변환
                    return JsonConvert.DeserializeObject<ConfigData>(decryptData);
                }
                return null;
            }
            return null;
        }
    }
}
