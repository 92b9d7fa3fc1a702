using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;

namespace DorbeVan.Manager.Core
{
    /// <summary>
    /// An X10 module at a house and unit address (e.g. A5). The X10 controller is a device: each
    /// command goes as one text line to the X10 gateway on this machine,
    /// "&lt;protocol&gt; &lt;address&gt;[ &lt;code&gt;] &lt;command&gt;[ &lt;parameter&gt;]".
    /// </summary>
    [DataContract]
    public abstract class X10 : Device, ISecondary
    {
        public const string GatewayHost = "localhost";
        public const int GatewayPort = 1099;

        [DataMember] public string Address;

        protected X10(string name, string address) : base(name)
        {
            Address = address;
        }

        protected abstract string Protocol { get; }

        protected virtual string Code
        {
            get { return null; }
        }

        public Dictionary<string, string> Commands
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "On", "on" },
                    { "Off", "off" },
                    { "Dim", "dim" },
                    { "Bright", "bright" }
                };
            }
        }

        /// <summary>
        /// Sends the command and returns the line sent, or "" when no gateway answers; it never
        /// throws, since it runs on the frame path.
        /// </summary>
        public string Process(SecondaryMsg msg, string command)
        {
            try
            {
                string line = Protocol + " " + Address + (string.IsNullOrEmpty(Code) ? "" : " " + Code) + " " + command
                    + (msg == null || string.IsNullOrEmpty(msg.Parameter) ? "" : " " + msg.Parameter);

                using (TcpClient client = new TcpClient())
                {
                    if (!client.ConnectAsync(GatewayHost, GatewayPort).Wait(1000))
                        return "";
                    byte[] data = Encoding.ASCII.GetBytes(line + "\n");
                    client.GetStream().Write(data, 0, data.Length);
                }
                return line;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    /// <summary>
    /// A module reached over the power line.
    /// </summary>
    [DataContract]
    public class X10PLC : X10
    {
        public X10PLC(string name, string address) : base(name, address) { }

        protected override string Protocol
        {
            get { return "plc"; }
        }
    }

    [DataContract]
    public class X10RawPLC : X10PLC
    {
        public X10RawPLC(string name, string address) : base(name, address) { }
    }

    [DataContract]
    public class X10QPLC : X10PLC
    {
        public X10QPLC(string name, string address) : base(name, address) { }
    }

    /// <summary>
    /// A module reached by radio.
    /// </summary>
    [DataContract]
    public class X10RF : X10
    {
        public X10RF(string name, string address) : base(name, address) { }

        protected override string Protocol
        {
            get { return "rf"; }
        }
    }

    /// <summary>
    /// A secured radio module, addressed with its numeric security code.
    /// </summary>
    [DataContract]
    public class X10SRF : X10
    {
        [DataMember] public string SecurityCode;

        public X10SRF(string name, string address, string code) : base(name, address)
        {
            SecurityCode = code;
        }

        protected override string Protocol
        {
            get { return "srf"; }
        }

        protected override string Code
        {
            get { return SecurityCode; }
        }
    }

    [DataContract]
    public class X10SHCRF : X10SRF
    {
        public X10SHCRF(string name, string address, string code) : base(name, address, code) { }

        protected override string Protocol
        {
            get { return "shcrf"; }
        }
    }
}
