using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DraveRia
{
    class Time
    {
        public static DateTime GetNtpTime(int iUTCAdd)
        {
            // 인터넷 연결 체크
            if ((NetworkInterface.GetIsNetworkAvailable()))
            {
                try
                {
                    byte[] ntpData = new byte[48]; //Array containing the SNTP fields

                    // 23.May.2022 NTP 서버의 응답값 길이는 48byte이다. 단, 첫 byte는 Client에서 Server로의 요청 시 0x1b로 설정하여줘야한다.
                    ntpData[0] = 0x1B;
                    // An empty address list throws at addresses[0] and falls back to the local
                    // clock.
                    IPAddress[] addresses = Dns.GetHostEntry("pool.ntp.org").AddressList;

                    // 23.May.2022 NTP의 포트는 123을 사용한다.
                    IPEndPoint ipEndPoint = new IPEndPoint(addresses[0], 123);

                    // 23.May.2022 .NET Framework의 Socket 클래스를 사용하여 NTP 서버에 접속한다. 여기서도 UDP 프로토콜을 사용하여야 한다.
                    Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                    try
                    {
                        // 23.May.2022 NTP 서버와 접속과 송수신은 다음과 같은 방법으로 처리한다.
                        socket.ReceiveTimeout = 3000;
                        socket.Connect(ipEndPoint);
                        socket.Send(ntpData);
                        socket.Receive(ntpData);
                        socket.Close();
                    }
                    catch
                    {
                        throw;
                    }
                    // Bytes 40–47 hold the transmit timestamp, seconds then fraction, both
                    // big-endian, hence the swap below.
                    ulong intPart = BitConverter.ToUInt32(ntpData, 40); //송신 타임스탬프 정수부
                    ulong fractPart = BitConverter.ToUInt32(ntpData, 44); //송신 타임스탬프 소수부
                    intPart = SwapEndianness(intPart);
                    fractPart = SwapEndianness(fractPart);

                    // 23.May.2022 NTP의 시간값은 1900년 1월 1일을 기점으로 시간을 표시합니다.
                    var milliseconds = intPart * 1000 + (fractPart * 1000) / 0x100000000L;
                    var networkDateTime = (new DateTime(1900, 1, 1)).AddMilliseconds((long)milliseconds);
                    return networkDateTime.AddHours(iUTCAdd);
                }
                catch (Exception ex)
                {
                    // The fallback is the local clock converted to UTC, and iUTCAdd is not added
                    // here.
                    return TimeZone.CurrentTimeZone.ToUniversalTime(DateTime.Now);
                }
            }
            else
            {
                return TimeZone.CurrentTimeZone.ToUniversalTime(DateTime.Now);
            }
        }

        // stackoverflow.com  Convert Endian 32 Bit
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
