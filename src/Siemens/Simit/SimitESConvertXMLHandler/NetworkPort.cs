/*
 * Describes one network interface position (station, rack, slot, subslot) together with its IP
 * settings. The HWNetworkParameter setter copies those settings from an XMLObject, and
 * TCommLocDevConfigKey derives a hexadecimal key from rack, slot and subslot.
 */
using System;
using Siemens.Simit.SimitESConvertXMLHandler;

namespace Siemens.Simit.SimitESConvertXMLHandler
{
    public class NetworkPort
    {
        public int station = -1;
        public int rack = -1;
        public int slot = -1;
        public int subslot = -1;
        public int lAddr = -1;

        public String name = "";
        public String ip = "";
        public String subnetMask = "";
        public String defaultGateway = "";
        public String nameOfStation = "";
        
        private XMLObject hwNetworkParameter = null;

        public XMLObject HWNetworkParameter
        {
            set
            {
                if (value == null)
                    return;
                hwNetworkParameter = value;
                // Missing attributes become empty strings; the -1 position fields are not touched
                // here.
                hwNetworkParameter.GetAttribute("Name", out name);
                hwNetworkParameter.GetAttribute("IPAddress", out ip);
                hwNetworkParameter.GetAttribute("SubnetMask", out subnetMask);
                hwNetworkParameter.GetAttribute("Gateway", out defaultGateway);
                hwNetworkParameter.GetAttribute("NameOfStation", out nameOfStation);
            }
        }

        public String TCommLocDevConfigKey
        {
            get
            {
                // Unset (negative) positions count as 0. For example, rack 1, slot 3 and subslot 0
                // give key 16 (10) and lDev 35 (23), so the result is "1023". X2 is only a minimum
                // width: rack 8 gives lDev 256 and three digits.
                int r = rack > -1 ? rack : 0;
                int s = slot > -1 ? slot : 0;
                int e = subslot > -1 ? subslot : 0;
                int lDev = r * 32 + s;
                int key = r * 16 + e;
                return key.ToString("X2") + lDev.ToString("X2");
            }
        }
    }
}
