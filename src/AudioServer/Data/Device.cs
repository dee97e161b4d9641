/*
 * Wraps a device identifier that must be non-null and non-empty. It is built either from a string
 * or from an XML node's "Id" attribute, and WriteTo writes it back as that same attribute. Both
 * constructors set Id and then call Verify, so no instance exists with an invalid Id. Devices sort
 * by ordinal comparison of their Ids.
 */
using System;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
    internal sealed class Device : IComparable<Device>
    {
        public Device(string deviceId)
        {
            if (null == deviceId)
            {
                throw new ArgumentNullException("deviceId");
            }

            Id = deviceId;

            // A null ID was rejected above, but an empty string gets past that check and is
            // rejected here with an AudioServerException.
            Verify();
        }

        public Device(XmlNode node)
        {
            if (null == node)
            {
                throw new ArgumentNullException("node");
            }

            Id = Xml.GetAttributeValue(node, "Id");

            Verify();
        }

        public string Id { get; private set; }

        public static bool IsValidId(string deviceId)
        {
            return !string.IsNullOrEmpty(deviceId);
        }

        public int CompareTo(Device other)
        {
            if (null != other)
            {
                return string.CompareOrdinal(Id, other.Id);
            }

            // Any device ranks after null, so nulls sort first.
            return 1;
        }

        public void WriteTo(XmlNode node)
        {
            if (null == node)
            {
                throw new ArgumentNullException("node");
            }

            Xml.AppendAttribute(node, "Id", Id);
        }

        private void Verify()
        {
            if (!IsValidId(Id))
            {
                throw new AudioServerException("Invalid device ID '" + Id + "'.");
            }
        }
    }
}
