using System;
using System.Collections.Generic;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
	/// <summary>
	/// A collection of <see cref="Device"/> objects. This class is designed to store devices in a list.
	/// This class implements <see cref="IEnumerable&lt;Device&gt;"/>.
	/// </summary>
	internal sealed class Devices : IEnumerable<Device>
	{
		/// <summary>
		/// The underlying list of Device objects.
		/// </summary>
		private readonly List<Device> list = new List<Device>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Devices"/> class with Device objects
		/// loaded from the specified XML node.
		/// </summary>
		/// <param name="node">
		/// The XML node that contains the devices' parameters.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="node"/> is null.
		/// </exception>
		/// <exception cref="AudioServerException">
		/// The operation could not be completed. For more information, see the inner exception.
		/// </exception>
		public Devices(XmlNode node)
		{
			// Throwing here, before any XML is read, keeps a null node from being treated as an
			// empty device list.
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// Xml.Find yields nothing when no child matches, so an empty Devices element gives an
			// empty collection rather than an error.
			foreach (var deviceNode in Xml.Find(node, "Device"))
			{
				this.list.Add(new Device(deviceNode));
			}

			// Duplicate IDs are rejected at load. Add keeps the same rule by checking Contains, so
			// IDs stay unique for the life of the collection.
			this.Verify();

			// List.Sort uses Device's default comparer. After this, indexer and enumeration order
			// follow that ordering, not the order in the XML.
			this.list.Sort();
		}

		/// <summary>
		/// Gets the number of <see cref="Device"/> objects in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.list.Count;
			}
		}

		/// <summary>
		/// Gets the <see cref="Device"/> object at the specified zero-based index of the collection.
		/// </summary>
		/// <param name="index">A zero-based index of the specified <see cref="Device"/> object to get.</param>
		/// <returns>
		/// The <see cref="Device"/> object at the specified zero-based index of the collection.
		/// </returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The specified <paramref name="index"/> is less than 0, or is equal to or greater than the number of the objects in the collection.
		/// </exception>
		public Device this[int index]
		{
			get
			{
				return this.list[index];
			}
		}

		/// <summary>
		/// Adds the <see cref="Device"/> object to the collection.
		/// </summary>
		/// <param name="device">A Device object to add.</param>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="device"/> is null.
		/// </exception>
		/// <exception cref="AudioServerException">
		/// The specified <paramref name="device"/> has the device ID already in the collection.
		/// </exception>
		public void Add(Device device)
		{
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}

			// Contains goes through FindIndexOf, so an invalid ID throws
			// ArgumentOutOfRangeException here before the duplicate check.
			if (this.Contains(device.Id))
			{
				throw new AudioServerException(string.Empty + "The specified device ID '" + device.Id + "' is already in the collection.");
			}

			this.list.Add(device);

			// Re-sorting after each Add keeps the list in the same order the constructor produces.
			this.list.Sort();
		}

		/// <summary>
		/// Determines whether the specified device ID is in the collection.
		/// </summary>
		/// <param name="deviceId">The ID of the Device to locate in the collection.</param>
		/// <returns>
		/// true if a Device with the specified device ID is found in the collection; otherwise, false.
		/// </returns>
		public bool Contains(string deviceId)
		{
			// This throws for a null or invalid ID instead of returning false.
			return null != Find(deviceId);
		}

		/// <summary>
		/// Searches for the Device with the specified deviceId and returns the Device if found.
		/// </summary>
		/// <param name="deviceId">The ID of the Device to search for.</param>
		/// <returns>
		/// The Device with the specified deviceId if found; otherwise, null.
		/// </returns>
		public Device Find(string deviceId)
		{
            int index = FindIndexOf(deviceId);
            if (-1 != index)
            {
                return this.list[index];
            }

            return null;
		}

		/// <summary>
		/// Searches for the Device with the specified deviceId and returns the index of the first occurrence within the collection.
		/// </summary>
		/// <param name="deviceId">The ID of the Device to search for.</param>
		/// <returns>
		/// The zero-based index of the first occurrence of the Device object with the specified deviceId if found; otherwise, -1.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="deviceId"/> is null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The specified <paramref name="deviceId"/> is not a valid device ID.
		/// </exception>
		public int FindIndexOf(string deviceId)
		{
			if (deviceId == null)
			{
				throw new ArgumentNullException("deviceId");
			}

			// A malformed ID throws instead of returning -1, so a typo never reads as "not found".
			if (!Device.IsValidId(deviceId))
			{
				throw new ArgumentOutOfRangeException("deviceId");
			}

			for (int i = 0; i < this.list.Count; i++)
			{
				// String == is an ordinal, case-sensitive comparison, so "ab" and "AB" are
				// different devices.
				if (this.list[i].Id == deviceId)
				{
					return i;
				}
			}
			
			return -1;
		}

        /// <summary>
        /// Performs the specified action on each element of the collection.
        /// </summary>
        /// <param name="action">The System.Action delegate to perform on each element of the collection.</param>
        /// <exception cref="ArgumentNullException">
        /// The specified <paramref name="action"/> is null.
        /// </exception>
        public void ForEach(Action<Device> action)
        {
            if (action == null)
            { 
                throw new ArgumentNullException("action");
            }

            try
            {
                this.list.ForEach(action);
            }
            catch (AudioServerException)
            {
                // AudioServerException passes through unchanged. Anything else from the action is
                // wrapped once with the same message. Devices before the failing one have already
                // been processed.
                throw;
            }
            catch (Exception ex)
            {
                throw new AudioServerException(ex.Message, ex);
            }
        }

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// An enumerator that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<Device> GetEnumerator()
		{
			return this.list.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="System.Collections.IEnumerator"/> that can be used to iterate through the collection.
		/// </returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Removes the specified <see cref="Device"/> object from the collection.
		/// </summary>
		/// <param name="device">The Device object to remove from the collection.</param>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="device"/> is null.
		/// </exception>
		/// <exception cref="AudioServerException">
		/// The specified <paramref name="device"/> is not found in the collection.
		/// </exception>
		public void Remove(Device device)
		{
			if (device == null)
			{
				throw new ArgumentNullException("device");
			}

			// The presence check is by ID, so a device whose ID is missing throws instead of being
			// ignored.
			if (!Contains(device.Id))
			{
				throw new AudioServerException(string.Empty + "The specified device ID '" + device.Id + "' is not found in the collection.");
			}

			this.list.Remove(device);
		}

		/// <summary>
		/// Saves the collection as an XML document to the specified XML node.
		/// </summary>
		/// <param name="node">An XML node to save to.</param>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="node"/> is null.
		/// </exception>
		/// <exception cref="AudioServerException">
		/// The operation could not be completed. For more information, see the inner exception.
		/// </exception>
		public void WriteTo(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// Going through ForEach makes failures from Device.WriteTo or AppendElement arrive as
			// AudioServerException. Elements appended before a failure remain in the node.
			this.ForEach((Device device) =>
			{
				device.WriteTo(Xml.AppendElement(node, "Device"));
			});
		}

		/// <summary>
		/// Verifies that no two devices in the collection share the same device ID.
		/// </summary>
		/// <exception cref="AudioServerException">
		/// Two devices have the same device ID in the collection.
		/// </exception>
		private void Verify()
		{
			// The pairwise check is O(n²). With zero or one device, Count - 1 is at most 0 and the
			// loop does not run.
			for (int i = 0; i < this.list.Count - 1; i++)
			{
				for (int j = i + 1; j < this.list.Count; j++)
				{
					string deviceId = this.list[i].Id;
					if (deviceId == this.list[j].Id)
					{
						throw new AudioServerException(string.Empty + "Two devices have the same ID '" + deviceId + "'.");
					}
				}
			}
		}
	}
}
