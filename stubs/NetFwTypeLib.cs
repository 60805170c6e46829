/*
 * Stand-in for NetFwTypeLib, the COM interop of the Windows firewall, with only what
 * App.CheckFirewall uses. No class here answers the ProgID "HNetCfg.FwMgr", so off Windows
 * CheckFirewall answers false.
 */
namespace NetFwTypeLib
{
    public enum NET_FW_IP_VERSION_
    {
        NET_FW_IP_VERSION_V4 = 0
    }

    public enum NET_FW_IP_PROTOCOL_
    {
        NET_FW_IP_PROTOCOL_UDP = 17
    }

    public interface INetFwMgr
    {
        void IsPortAllowed(string imageFileName, NET_FW_IP_VERSION_ ipVersion, int portNumber, string localAddress, NET_FW_IP_PROTOCOL_ ipProtocol, out object allowed, out object restricted);
    }
}
