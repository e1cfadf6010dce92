/*
 * Details of one network adapter and its addresses, with a copy whose address array is separate
 * from the source's array.
 */
namespace Lorsalia.Utilities.Generic
{
    [CppJsonQt]
    public class NetworkAdapter
    {
        public string Name { get; set; }
        public string MACAddress { get; set; }
        public bool DHCPEnabled { get; set; }
        public string DatabasePath { get; set; }
        public int InterfaceIndex { get; set; }
        public int InterfaceType { get; set; }
        public ushort AdapterTypeId { get; set; }
        public IPAddresses[] NetworkAddress { get; set; }

        /// <summary>
        /// MemberwiseClone copies the strings and values. NetworkAddress is then copied as well, so
        /// the clone's array can be changed on its own; IPAddresses is a struct, so the array copy
        /// copies each element, while the IPAddress objects inside stay shared.
        /// </summary>
        public NetworkAdapter Clone()
        {
            NetworkAdapter clone = (NetworkAdapter)MemberwiseClone();
            clone.NetworkAddress = (IPAddresses[])NetworkAddress?.Clone();
            return clone;
        }
    }
}
