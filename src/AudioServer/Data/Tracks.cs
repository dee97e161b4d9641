/*
 * Loads tracks from the Track child elements of an XML node, refuses to build a set with duplicate
 * IDs, and offers lookup by ID and writing back to a stream or to XML. Find and Contains both go
 * through FindIndexOf, which checks the ID before scanning. Both WriteTo methods go through
 * ForEach, so any failure while writing a track surfaces as AudioServerException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Com.VelneLia.AudioServer.Data
{
	//---------------------------------------------------------------------
	//	class Tracks
	//---------------------------------------------------------------------

	internal sealed class Tracks : IEnumerable<Track>
	{
		/// <summary>
		/// Tracks are kept in the order their elements appear; after construction no two share an
		/// ID.
		/// </summary>
		private readonly List<Track> list = new List<Track>();

		public Tracks( XmlNode node )
		{
			if ( node == null ) throw new ArgumentNullException( "node" );
			// A node with no Track children yields an empty sequence, so an empty collection is
			// allowed.
			foreach ( XmlNode trackNode in Xml.Find( node, "Track" ) )
			{
				this.list.Add( new Track( trackNode ) );
			}
			// Runs after every track has loaded, so a duplicate anywhere aborts construction and
			// no instance with repeated IDs is ever returned.
			Verify();
		}

		// Methods

		public bool Contains( string trackId )
		{
			return null != Find( trackId );
		}

		public Track Find( string trackId )
		{
			int index = FindIndexOf( trackId );
			return ( -1 != index ) ? this.list[index] : null;
		}

		public int FindIndexOf( string trackId )
		{
			if ( trackId == null ) throw new ArgumentNullException( "trackId" );
			// A malformed ID throws instead of giving -1, so Find and Contains throw too; only a
			// well-formed but absent ID gives -1, null or false.
			if ( !Track.IsValidId( trackId ) ) throw new AudioServerException( string.Empty +
				"The specified track ID '" + trackId + "' is invalid." );
			for ( int index = 0; index < this.list.Count; index++ )
			{
				// The first match wins, and Verify ensures there is at most one.
				if ( this.list[index].Id == trackId ) return index;
			}
			return -1;
		}

		public void ForEach( Action<Track> action )
		{
			if ( action == null ) throw new ArgumentNullException( "action" );
			try
			{
				// The first failing action stops the walk, and tracks before it have already been
				// handled. AudioServerException is rethrown unchanged; any other exception is
				// wrapped with its message.
				this.list.ForEach( action );
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
		}

		public IEnumerator<Track> GetEnumerator() { return this.list.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumerator(); }

		public void WriteTo( Stream stream )
		{
			if ( stream == null ) throw new ArgumentNullException( "stream" );
			try
			{
				using ( IO.StreamWriter writer = new IO.StreamWriter( stream ) )
				{
					// The track count goes out before the tracks themselves.
					writer.Write( this.list.Count );
				}
				ForEach( ( track ) => track.WriteTo( stream ) );
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
		}

		public void WriteTo( XmlNode node )
		{
			if ( node == null ) throw new ArgumentNullException( "node" );
			try
			{
				// Each track gets its own new Track element appended to node in list order, the
				// same shape the constructor reads.
				ForEach( ( track ) => track.WriteTo( Xml.AppendElement( node, "Track" ) ) );
			}
			catch ( AudioServerException ) { throw; }
			catch ( Exception e ) { throw new AudioServerException( e.Message, e ); }
		}

		// helpers

		private void Verify()
		{
			// Compares every pair once; for IDs a, b, a the pair first=0 and second=2 matches and
			// throws naming 'a'.
			for ( int first = 0; first < this.list.Count - 1; first++ )
			{
				for ( int second = first + 1; second < this.list.Count; second++ )
				{
					if ( this.list[first].Id == this.list[second].Id )
					{
						throw new AudioServerException( string.Empty +
							"Two tracks have the same id '" + this.list[first].Id + "'." );
					}
				}
			}
		}
	}
}
