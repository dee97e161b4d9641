using System;
using System.IO;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
    using IO;

	/// <summary>
	/// Represents the track information.
	/// </summary>
	internal sealed class Track
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Track"/> class with its parameters
		/// loaded from the specified XML node.
		/// </summary>
		/// <param name="node">
		/// The XML node that contains track parameters.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="node"/> is null.
		/// </exception>
		/// <exception cref="AudioServerException">
		/// The extension, ID or name for track is invalid;
		/// or the operation could not be completed. For more information, see the inner exception.
		/// </exception>
		public Track(XmlNode node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// Properties are set only here, so every constructed Track has passed Verify and holds
			// three non-empty strings.
			Id = Xml.GetAttributeValue(node, "Id");

			Extension = Xml.GetAttributeValue(node, "Extension");

			Name = Xml.GetAttributeValue(node, "Name");

			// Verify runs after all three attributes are read, and throws AudioServerException on
			// the first null or empty one.
			Verify();
		}

		/// <summary>
		/// Gets the track extension.
		/// </summary>
		public string Extension
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the track ID.
		/// </summary>
		public string Id
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the track name.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Determines whether the specified track extension is valid.
		/// </summary>
		/// <param name="extension">The track extension to check.</param>
		/// <returns>
		/// true if the specified track extension is valid; otherwise, false.
		/// </returns>
		public static bool IsValidExtension(string extension)
		{
			// Only null and empty are rejected; a whitespace-only extension passes.
			return !string.IsNullOrEmpty(extension);
		}

		/// <summary>
		/// Determines whether the specified ID for track is valid.
		/// </summary>
		/// <param name="trackId">The ID for track to check.</param>
		/// <returns>
		/// true if the specified ID for track is valid; otherwise, false.
		/// </returns>
		public static bool IsValidId(string trackId)
		{
			return !string.IsNullOrEmpty(trackId);
		}

		/// <summary>
		/// Determines whether the specified track name is valid.
		/// </summary>
		/// <param name="name">The track name to check.</param>
		/// <returns>
		/// true if the specified track name is valid; otherwise, false.
		/// </returns>
		public static bool IsValidName(string name)
		{
			return !string.IsNullOrEmpty(name);
		}

		/// <summary>
		/// Writes the track ID, name and extension to the specified stream.
		/// </summary>
		/// <param name="stream">A stream to write to. This stream must be writable.</param>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="stream"/> is null.
		/// </exception>
		public void WriteTo(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// Disposing the writer also closes the caller's stream, so the stream cannot be used
			// after this call.
			using (var writer = new StreamWriter(stream))
			{
				// The values go out as UTF-8 text back to back with no separator or length, in the
				// order Id, Name, Extension.
				writer.Write(Id);
				writer.Write(Name);
				writer.Write(Extension);
			}
		}

		/// <summary>
		/// Saves the track information as an XML document to the specified XML node.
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

			// Attribute names match those the constructor reads.
			Xml.AppendAttribute(node, "Id", Id);
			Xml.AppendAttribute(node, "Extension", Extension);
			Xml.AppendAttribute(node, "Name", Name);
		}

		/// <summary>
		/// Verifies the validity of all track properties.
		/// </summary>
		/// <exception cref="AudioServerException">
		/// The ID, extension or name of the track is invalid.
		/// </exception>
		private void Verify()
		{
			// Id is checked first so the later messages can include a non-empty Id.
			if (!IsValidId(Id))
			{
				throw new AudioServerException(string.Empty + "The track ID '" + Id + "' is invalid.");
			}

			if (!IsValidExtension(Extension))
			{
				throw new AudioServerException(string.Empty + "The track extension '" + Extension + "' is invalid for track ID '" + Id + "'.");
			}

			if (!IsValidName(Name))
			{
				throw new AudioServerException(string.Empty + "The track name '" + Name + "' is invalid for track ID '" + Id + "'.");
			}
		}
	}
}
