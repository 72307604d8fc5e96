/*
 * Enumerates the machine's serial COM ports through WMI plug-and-play entities and classifies each
 * one as Bluetooth, USB or RS-232. DetectPorts keeps only entities whose caption contains "(COM"
 * and takes the port number and display name from that caption. It then chooses the type from the
 * PnP device ID prefix; Bluetooth ports get their description from registry values. Results are
 * keyed by port number in a dictionary created on the first match, so the method returns null, not
 * an empty dictionary, when no port is found. Exceptions from WMI, the registry or the dictionary
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Text;



namespace Brimeto.GalneNix.Connections.Serial
{
    public static class SerialPortDetector
    {
        public static Dictionary<int, SerialPortDetector.SerialPortEntry> DetectPorts()
        {
            Dictionary<int, SerialPortDetector.SerialPortEntry> openPorts = null;

            try
            {
                ManagementScope connectionScope = new ManagementScope();

                SelectQuery serialQuery = new System.Management.SelectQuery("SELECT * FROM Win32_PnPEntity");
                ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(connectionScope, serialQuery);

                foreach (ManagementObject item in searcher.Get())
                {
                    if (item["Caption"] == null)
                        continue;

                    string desc = item["Caption"].ToString();
                    if (!desc.Contains("(COM"))
                        continue;

                    int index;
                    // Starts index at 0. It keeps that value only if the port number in the
                    // caption does not fit in an int.
                    int.TryParse("0", out index);
                    SerialPortEntry entry = null;
                    string friendlyName = "";

                    // Splits a caption such as "Some Device (COM12)" into the name "Some Device"
                    // and port number 12. Captions that do not end in a parenthesised COM part
                    // produce no entry.
                    Match friendlyNameMatch = Regex.Match(desc, @"^(.*)\s+\((COM(\d+)).*\)$");
                    if (friendlyNameMatch.Success)
                    {
                        friendlyName = friendlyNameMatch.Result("$1").Trim();
                        int.TryParse(friendlyNameMatch.Result("$3"), out index);
                        // The name is rebuilt from the parsed number, so a caption reading COM012
                        // gives "COM12".
                        string portName = string.Format("COM{0}", index);

                        // Get the PnP device ID
                        string PnpDeviceId = item["PnpDeviceId"].ToString();

                        // ------------------------------------  BLUETOOTH ------------------------------------
                        if (PnpDeviceId.StartsWith(@"BTHENUM"))
                        {
                            // Bluetooth IDs that do not match this pattern are skipped entirely.
                            // The groups give dev_id, addr and enum_uid, lowercased for use in the
                            // registry paths below.
                            Match btMatch = Regex.Match(PnpDeviceId, @"BTHENUM\\(DEV_\w+)\\(\d+&\w+&\d+&(\d))_(\w+)");
                            if (!btMatch.Success)
                                continue;

                            string dev_id = btMatch.Result("$1").ToLower();
                            string addr = btMatch.Result("$2").ToLower();
                            string enum_uid = btMatch.Result("$3").ToLower();

                            string cDeviceName = "";
                            string cPortFriendlyName = "";
                            byte[] nameBytes = null;

                            string cUIDFriendlyName = string.Format(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\BTHPORT\Parameters\Devices\{0}", addr);
                            // Registry.GetValue returns null when the key is absent, which leaves
                            // cDeviceName empty. Stored bytes are decoded as UTF-8 with trailing
                            // NULs removed.
                            nameBytes = (byte[])Registry.GetValue(cUIDFriendlyName, "DeviceName", null);
                            if (null != nameBytes)
                            {
                                cDeviceName = Encoding.UTF8.GetString(nameBytes).TrimEnd(new char[] { '\0' });
                            }

                            // Look through the control sets of the registry for the port's friendly name
                            RegistryKey ccsSubKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\");

                            if (ccsSubKey != null)
                            {
                                // Every subkey of SYSTEM is tried in turn, and the first one
                                // holding FriendlyName wins, whether stored as bytes or as a
                                // string. Values of other types are passed over.
                                string[] subKeyNames = ccsSubKey.GetSubKeyNames();
                                for (int i = 0; i < subKeyNames.Length; i++)
                                {
                                    string controlSet = subKeyNames[i];
                                    cUIDFriendlyName = string.Format(@"HKEY_LOCAL_MACHINE\SYSTEM\{1}\Enum\BTHENUM\{2}\{0}_{3}\Device Parameters", addr, controlSet, dev_id, enum_uid);
                                    object friendlyValue = Registry.GetValue(cUIDFriendlyName, "FriendlyName", null);
                                    nameBytes = friendlyValue as byte[];
                                    if (null != nameBytes)
                                    {
                                        cPortFriendlyName = Encoding.UTF8.GetString(nameBytes).TrimEnd(new char[] { '\0' });
                                        break;
                                    }
                                    if (friendlyValue is string)
                                    {
                                        cPortFriendlyName = ((string)friendlyValue).TrimEnd(new char[] { '\0' });
                                        break;
                                    }
                                }
                            }

                            // Either part may be empty, which gives a description of just " - "
                            // when neither registry value exists.
                            entry = new SerialPortDetector.SerialPortEntry(SerialPortEntry.PortType.Bluetooth, index, portName, cDeviceName + " - " + cPortFriendlyName);
                        }

                        // ------------------------------------  USB ------------------------------------
                        else if (PnpDeviceId.StartsWith(@"USB\VID"))
                        {
                            // For an ID such as USB\VID_1234&PID_ABCD\5&1&0\2, the description
                            // becomes "VID_1234&PID_ABCD\5&1&0 (USB)". USB IDs that do not match
                            // are kept as Unknown with the caption name.
                            Match usbMatch = Regex.Match(PnpDeviceId, @"(USB\\(VID_(\w+)&PID_(\w+)\\[\w&]+)\\\d+)");
                            if (usbMatch.Success)
                            {
                                string usbDeviceName = usbMatch.Result("$2");
                                entry = new SerialPortDetector.SerialPortEntry(SerialPortEntry.PortType.USB, index, portName, usbDeviceName + " (USB)");
                            }
                            else
                            {
                                entry = new SerialPortEntry(SerialPortEntry.PortType.Unknown, index, portName, friendlyName);
                            }
                        }
                        // ------------------------------------  RS-232 ------------------------------------
                        else
                        {
                            // Any other device ID prefix is treated as RS-232 and described by the
                            // caption name.
                            entry = new SerialPortEntry(SerialPortEntry.PortType.RS232, index, portName, friendlyName);
                        }



                        if (null == openPorts)
                        {
                            openPorts = new Dictionary<int, SerialPortEntry>();
                        }
                        // Add throws ArgumentException if two captions yield the same port number,
                        // and that ends the whole detection.
                        openPorts.Add(index, entry);
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged, so no partial dictionary is returned.
                throw;
            }

            return openPorts;
        }

        /// <summary>
        /// Description of one detected port: its type, COM number, port name such as COM5, and
        /// display text. The setters are private, so values come only from the constructor.
        /// </summary>
        public class SerialPortEntry
        {
            private SerialPortEntry.PortType cType;

            private int cIndex;

            private string cName;

            private string cDescription;

            public SerialPortDetector.SerialPortEntry.PortType Type
            {
                get
                {
                    return this.cType;
                }
                private set
                {
                    this.cType = value;
                }
            }


            public int Index
            {
                get
                {
                    return this.cIndex;
                }
                private set
                {
                    this.cIndex = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.cName;
                }
                private set
                {
                    this.cName = value;
                }
            }

            public string Description
            {
                get
                {
                    return this.cDescription;
                }
                private set
                {
                    this.cDescription = value;
                }
            }


            public SerialPortEntry(SerialPortDetector.SerialPortEntry.PortType type, int index, string name, string description)
            {
                this.Type = type;
                this.Index = index;
                this.Name = name;
                this.Description = description;
            }



            /// <summary>
            /// Classification that DetectPorts chooses from the PnP device ID prefix.
            /// </summary>
            public enum PortType
            {
                None,
                Unknown,
                RS232,
                USB,
                Bluetooth
            }

        }
    }
}
