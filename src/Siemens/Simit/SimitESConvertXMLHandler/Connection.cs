/*
 * Holds the two ends of a communication connection read from hardware configuration objects.
 * ConnectionEndpoint takes its name, ID, addresses, TSAPs, type and flags from an XMLObject
 * through the HWConnection setter. It takes its local IP and logical address from a NetworkPort
 * through the Port setter. Connection derives type, fast and active state from the endpoints, with
 * the local end deciding; a missing local end gives NOTSUPPORTED or false.
 */
using System;
using Siemens.Simit.Logging;
using Siemens.Simit.SimitESConvertXMLHandler;

namespace Siemens.Simit.SimitESConvertXMLHandler
{
    public class Connection
    {
        public ConnectionEndpoint localEndPoint;
        public ConnectionEndpoint remoteEndPoint;
        /// <summary>
        /// FastConnection does not read this field; it looks only at the endpoints.
        /// </summary>
        public bool fast;
        public bool server;

        public ConnectionType Type
        {
            get
            {
                if (localEndPoint != null)
                    return localEndPoint.Type;
                return ConnectionType.NOTSUPPORTED;
            }
        }

        public bool FastConnection
        {
            get
            {
                if (localEndPoint != null)
                {
                    // A connection counts as fast when either end is flagged; the remote end is
                    // looked at only when a local end exists.
                    if (remoteEndPoint != null)
                        return localEndPoint.Fast || remoteEndPoint.Fast;
                    return localEndPoint.Fast;
                }
                return false;
            }
        }

        public bool Active
        {
            get { return localEndPoint != null && localEndPoint.Active; }
        }

        public void Dump()
        {
            // Logged at warning level. The endpoint dump leaves out Active and Fast.
            Log.Basic.Warn("Local {0}", localEndPoint != null ? localEndPoint.Dump() : "null", false);
            Log.Basic.Warn("Remote {0}", remoteEndPoint != null ? remoteEndPoint.Dump() : "null", false);
        }
    }

    public class ConnectionEndpoint
    {
        public string Name = "";
        public int ID = -1;
        public int AG = 1;
        public String LocalIP = "";
        public String LocalTSAP = "";
        public String RemoteIP = "";
        public String RemoteTSAP = "";
        public int LAddr = -1;
        public ConnectionType Type = ConnectionType.NOTSUPPORTED;
        public bool Active = false;
        public bool Fast = false;

        private XMLObject hwConnection = null;
        public XMLObject station = null, cpu = null, cp = null, vc = null;
        public int iniID
        {
            get
            {
                // IDs above 65535 keep only their upper 16 bits. ID 196609 (0x00030001) gives 3,
                // while ID 42 and the default -1 are returned unchanged.
                if (ID > UInt16.MaxValue)
                {
                    return ID >> 16;
                }
                else
                    return ID;
            }
        }

        public XMLObject HWConnection
        {
            set
            {
                // Null is ignored and keeps all current values.
                if (value == null)
                    return;

                hwConnection = value;
                String stringVal = "";
                bool b = false;

                hwConnection.GetAttribute("ID", out stringVal);
                // A missing or non-numeric ID makes TryParse set ID to 0, replacing the default
                // -1.
                Int32.TryParse(stringVal, out ID);
                // GetAttribute yields an empty string when the attribute is missing, so both
                // addresses are overwritten on every call.
                hwConnection.GetAttribute("RemoteAddress", out RemoteIP);
                hwConnection.GetAttribute("LocalAddress", out LocalIP);
                // Compared case-insensitively. An unknown value gives NOTSUPPORTED, and a missing
                // Type attribute keeps the current type.
                if (hwConnection.GetAttribute("Type", out stringVal))
                {
                    if (stringVal.ToUpper().Equals("UDP"))
                        Type = ConnectionType.UDP;
                    else if (stringVal.ToUpper().Equals("ISOONTCP"))
                        Type = ConnectionType.ISOonTCP;
                    else if (stringVal.ToUpper().Equals("S7"))
                        Type = ConnectionType.S7;
                    else if (stringVal.ToUpper().Equals("S7H"))
                        Type = ConnectionType.S7H;
                    else if (stringVal.ToUpper().Equals("TCP"))
                        Type = ConnectionType.TCP;
                    else
                        Type = ConnectionType.NOTSUPPORTED;
                }
                if (hwConnection.GetAttribute("RemoteTSAP", out stringVal))
                    RemoteTSAP = stringVal;
                if (hwConnection.GetAttribute("LocalTSAP", out stringVal))
                    LocalTSAP = stringVal;
                if (hwConnection.GetAttribute("Name", out stringVal))
                    Name = stringVal;
                // Only a value stored as bool is taken; an Active attribute held as a string
                // leaves Active unchanged.
                if (hwConnection.GetAttribute("Active", out b))
                    Active = b;
                // Fast is only ever set to true here, never reset, and only for the value "fast"
                // in any letter case.
                if (hwConnection.GetAttribute("Fast Connection", out stringVal))
                    if (stringVal.ToLower().Equals("fast"))
                        Fast = true;
            }
        }

        public NetworkPort Port
        {
            set
            {
                // Overwrites the LocalIP set by HWConnection, so whichever of the two setters runs
                // last decides the local address.
                if (value == null)
                    return;
                LocalIP = value.ip;
                LAddr = value.lAddr;
            }
        }

        public string Dump()
        {
            return "Name:" + Name +
            "|ID:" + ID +
            "|AG:" + AG +
            "|LAddr:" + LAddr +
            "|LocalIP:" + LocalIP +
            "|LocalTSAP:" + LocalTSAP +
            "|RemoteIP:" + RemoteIP +
            "|RemoteTSAP:" + RemoteTSAP +
            "|Type:" + Type;
        }
    }
}
