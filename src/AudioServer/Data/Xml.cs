/*
 * Static System.Xml helpers used to read and write data: appending attributes and elements,
 * selecting nodes by XPath, formatting a document as text and reading required attributes. Null
 * arguments raise ArgumentNullException. Other failures become AudioServerException, while
 * AudioServerException passes through unchanged, so callers handle a single type for XML problems.
 * Tracks uses Find to load and AppendElement to save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
	//---------------------------------------------------------------------
	//	Xml
	//---------------------------------------------------------------------

	internal static class Xml
	{
		// Methods

		public static XmlAttribute AppendAttribute( XmlNode node, string name, string value )
		{
			if ( node == null ) throw new ArgumentNullException( "node" );
			if ( name == null ) throw new ArgumentNullException( "name" );
			if ( value == null ) throw new ArgumentNullException( "value" );
			try
			{
				XmlAttributeCollection attributes = node.Attributes;
				// Attributes is null for nodes that cannot carry attributes, such as text nodes or
				// the document itself.
				if ( attributes == null ) throw new AudioServerException( "The node has no attributes collection." );
				XmlDocument ownerDocument = node.OwnerDocument;
				// The attribute has to be created by the document that owns node, and
				// OwnerDocument is null when node is itself an XmlDocument.
				if ( ownerDocument == null ) throw new AudioServerException( "The node has no owner document." );
				XmlAttribute attribute = ownerDocument.CreateAttribute( name );
				attribute.Value = value;
				// If an attribute with the same name already exists, Append replaces it and does
				// not add a second one.
				return attributes.Append( attribute );
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
		}

		public static XmlElement AppendElement( XmlDocument document, string name )
		{
			if ( document == null ) throw new ArgumentNullException( "document" );
			if ( name == null ) throw new ArgumentNullException( "name" );
			try
			{
				XmlElement element = document.CreateElement( name );
				// A document holds only one root element, so a second call on the same document
				// fails here and comes back as AudioServerException.
				document.AppendChild( element );
				return element;
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
		}

		public static XmlElement AppendElement( XmlNode node, string name )
		{
			if ( node == null ) throw new ArgumentNullException( "node" );
			if ( name == null ) throw new ArgumentNullException( "name" );
			try
			{
				XmlDocument document = node.OwnerDocument;
				// Needed because CreateElement belongs to the document; an element created by
				// another document could not be appended to node.
				if ( document == null ) throw new AudioServerException( "The node has no owner document." );
				XmlElement element = document.CreateElement( name );
				node.AppendChild( element );
				return element;
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
		}

		public static IEnumerable<XmlNode> Find( XmlNode node, string xpath )
		{
			// This is an iterator, so even this check and the SelectNodes call only run when
			// enumeration starts, not when Find is called.
			if ( xpath == null ) throw new ArgumentNullException( "xpath" );
			// A null node yields an empty sequence instead of throwing, unlike a null xpath.
			if ( node == null ) yield break;
			XmlNodeList nodeList;
			try
			{
				// The XPath is evaluated relative to node, so "Track" matches its direct Track
				// children. A malformed expression throws and is wrapped.
				nodeList = node.SelectNodes( xpath );
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
			if ( nodeList == null ) yield break;
			for ( int index = 0; index < nodeList.Count; index++ ) yield return nodeList[index];
		}

		public static string Format( XmlDocument document )
		{
			if ( document == null ) throw new ArgumentNullException( "document" );
			try
			{
				StringBuilder builder = new StringBuilder();
				// Output uses tab indentation, one element per line and no XML declaration.
				XmlWriterSettings settings = new XmlWriterSettings()
					{ Encoding = Encoding.ASCII
					, Indent = true
					, IndentChars = "\t"
					, NewLineOnAttributes = false
					, OmitXmlDeclaration = true
					};
				XmlWriter writer = XmlWriter.Create( builder, settings );
				if ( writer == null ) throw new AudioServerException( "Failed to create XML writer." );
				using ( writer )
				{
					document.WriteTo( writer );
					// Flushing and closing before ToString ensures buffered output has reached the
					// builder.
					writer.Flush();
					writer.Close();
				}
				return builder.ToString();
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
		}

		public static string GetAttributeValue( XmlNode node, string name )
		{
			if ( node == null ) throw new ArgumentNullException( "node" );
			XmlAttributeCollection attributes = node.Attributes;
			if ( attributes == null ) throw new AudioServerException( "The node has no attributes collection." );
			XmlAttribute attribute = attributes[name];
			// A missing attribute throws rather than returning null, so every caller may rely on
			// getting a value.
			if ( attribute == null ) throw new AudioServerException( string.Empty +
				"The attributes collection does not contain an '" + name + "' attribute." );
			return attribute.Value;
		}
	}
}
