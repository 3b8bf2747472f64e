/*
 * Holds a host string with a port, compares addresses by both parts, and formats and parses the
 * "host:port" text form.
 */
using System;

namespace CoreUtil
{
    public class ServerAddress
    {
        public string ipAddress;
        public int port;

        public ServerAddress(string _ipAddress, int _port)
        {
            ipAddress = _ipAddress;
            port = _port;
        }

        public override int GetHashCode()
        {
            // Sums the string hash and the port, so addresses that are equal under Equals give
            // equal hashes.
            return ipAddress.GetHashCode() + port;
        }

        public override bool Equals(object obj)
        {
            ServerAddress otherAddr = obj as ServerAddress;
            if (otherAddr == null)
                return false;
            return otherAddr.ipAddress == ipAddress && otherAddr.port == port;
        }

        public override string ToString()
        {
            return ipAddress + ":" + port.ToString();
        }

        public bool IsPrivateIP()
        {
            // Tests text prefixes only, so of the 172 range just addresses starting with 172.16.
            // match.
            return ipAddress.StartsWith("10.") ||
                ipAddress.StartsWith("172.16.") ||
                ipAddress.StartsWith("192.168.") ||
                ipAddress.StartsWith("localhost");
        }

        public static ServerAddress FromString(string str)
        {
            string[] parts = str.Split(':');
            return new ServerAddress(parts[0], int.Parse(parts[1]));
        }
    }
}
