/*
 * Parses one device status reply from a stream and exposes playback state, battery, volume and
 * timing, plus derived values for display. The header name picks the layout. Paused and playing
 * replies go through ReadActivePlaybackData for position, duration and IDs; stopped and unknown
 * replies carry only battery and volume, and unknown adds a trailing code. ResponseTime is
 * recorded at parse so ElapsedEstimate can project playback forward. The rounded and text
 * properties build on these values and give zero or empty unless paused or playing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Com.VelneLia.AudioServer.IO
{
	//---------------------------------------------------------------------
	//	class StatusResponse
	//---------------------------------------------------------------------

	internal sealed class StatusResponse
	{
		public StatusResponse( Stream stream )
		{
			if ( stream == null ) throw new ArgumentNullException( "stream" );
			if ( !stream.CanRead ) throw new AudioServerException( "The specified stream does not support reading." );
			using ( StreamReader reader = new StreamReader( stream ) )
			{
				string type = reader.ReadHeaderName();
				// Taken right after the header and before the body is parsed; ElapsedEstimate
				// measures from this moment.
				ResponseTime = DateTime.Now;
				switch ( type )
				{
					case "REPA":
						State = PlaybackState.Paused;
						ReadActivePlaybackData( reader );
						break;
					case "REPL":
						State = PlaybackState.Playing;
						ReadActivePlaybackData( reader );
						break;
					case "REST":
						State = PlaybackState.Stopped;
						reader.ReadInt32( 8 );
						reader.SetRemaining( 8 );
						ReadBatteryAndVolume( reader );
						reader.VerifyEndOfData();
						break;
					case "REUS":
						State = PlaybackState.Unknown;
						// An unknown-state reply carries the same battery and volume, followed by
						// a code that is read and thrown away.
						reader.ReadInt32( 12 );
						reader.SetRemaining( 12 );
						ReadBatteryAndVolume( reader );
						ReadUnknownResponseCode( reader );
						reader.VerifyEndOfData();
						break;
					default:
						throw new AudioServerException( string.Empty +
							"The type of status response '" + type + "' is invalid." );
				}
			}
		}

		// Properties

		public int Battery { get; private set; }

		public TimeSpan Duration { get; private set; }

		public TimeSpan DurationRounded
		{
			// Ceiling rounds partial seconds up, so 61.2 s becomes 62 s.
			get { return IsPausedOrPlaying ? TimeSpan.FromSeconds( Math.Ceiling( Duration.TotalSeconds ) ) : TimeSpan.Zero; }
		}

		public TimeSpan Elapsed { get; private set; }

		public TimeSpan ElapsedEstimate
		{
			get
			{
				if ( !IsPausedOrPlaying ) return TimeSpan.Zero;
				// Adds the wall-clock time since the reply to the reported position, capped at
				// Duration. For example, 30 s reported plus 2.5 s since the reply gives 32.5 s,
				// and a 30 s track caps at 30 s.
				TimeSpan estimate = Elapsed + ( DateTime.Now - ResponseTime );
				return ( estimate > Duration ) ? Duration : estimate;
			}
		}

		public TimeSpan ElapsedEstimateRounded
		{
			get { return IsPausedOrPlaying ? TimeSpan.FromSeconds( Math.Ceiling( ElapsedEstimate.TotalSeconds ) ) : TimeSpan.Zero; }
		}

		public TimeSpan ElapsedRounded
		{
			get { return IsPausedOrPlaying ? TimeSpan.FromSeconds( Math.Ceiling( Elapsed.TotalSeconds ) ) : TimeSpan.Zero; }
		}

		public string ElapsedText
		{
			get
			{
				switch ( State )
				{
					case PlaybackState.Paused:
						// While paused the reported position is shown as is; while playing it is
						// projected forward.
						return FormatTimeSpan( ElapsedRounded );
					case PlaybackState.Playing:
						return FormatTimeSpan( ElapsedEstimateRounded );
					default:
						return string.Empty;
				}
			}
		}

		/// <summary>
		/// Both warnings trigger below 10 on the 0 to 100 range that ReadBatteryAndVolume enforces.
		/// </summary>
		public bool IsBatteryWarning { get { return Battery < 10; } }

		public bool IsPaused { get { return State == PlaybackState.Paused; } }

		public bool IsPausedOrPlaying { get { return IsPaused || IsPlaying; } }

		public bool IsPlaying { get { return State == PlaybackState.Playing; } }

		public bool IsVolumeWarning { get { return Volume < 10; } }

		public DateTime ResponseTime { get; private set; }

		public TimeSpan RemainingRounded
		{
			get
			{
				switch ( State )
				{
					case PlaybackState.Paused:
						// Both sides are rounded up before subtracting. With duration 180.4 s and
						// elapsed 60.2 s, 181 minus 61 gives 120 s.
						return DurationRounded - ElapsedRounded;
					case PlaybackState.Playing:
						return DurationRounded - ElapsedEstimateRounded;
					default:
						return TimeSpan.Zero;
				}
			}
		}

		public string RemainingText
		{
			get
			{
				switch ( State )
				{
					case PlaybackState.Paused:
					case PlaybackState.Playing:
						return FormatTimeSpan( RemainingRounded );
					default:
						return string.Empty;
				}
			}
		}

		public PlaybackState State { get; private set; }

		public string TrackId { get; private set; }

		public string TrackListId { get; private set; }

		public float TrackProgress
		{
			get
			{
				// Guards against dividing by zero for a zero-length track. Elapsed is checked
				// against Duration at parse and the estimate is capped, so the result stays
				// between 0 and 1.
				if ( Duration <= TimeSpan.Zero ) return 0f;
				switch ( State )
				{
					case PlaybackState.Paused:
						return (float)( Elapsed.TotalMilliseconds / Duration.TotalMilliseconds );
					case PlaybackState.Playing:
						return (float)( ElapsedEstimate.TotalMilliseconds / Duration.TotalMilliseconds );
					default:
						return 0f;
				}
			}
		}

		public int Volume { get; private set; }

		// helpers

		private static string FormatTimeSpan( TimeSpan timeSpan )
		{
			StringBuilder builder = new StringBuilder();
			// Hours appear only from one hour up: 3725 s gives "1:02:05" and 125 s gives "2:05".
			// TotalHours also counts whole days, so 25 h shows as 25.
			if ( timeSpan.TotalHours >= 1.0 )
			{
				builder.Append( (int)Math.Floor( timeSpan.TotalHours ) );
				builder.Append( ":" );
				builder.AppendFormat( CultureInfo.CurrentCulture, "{0:00}", timeSpan.Minutes );
			}
			else
			{
				builder.Append( timeSpan.Minutes );
			}
			builder.AppendFormat( CultureInfo.CurrentCulture, ":{0:00}", timeSpan.Seconds );
			return builder.ToString();
		}

		private static void ReadUnknownResponseCode( StreamReader reader )
		{
			reader.ReadInt32();
		}

		private void ReadActivePlaybackData( StreamReader reader )
		{
			// The body starts with its own length, which bounds the reads that follow;
			// VerifyEndOfData at the end rejects any extra bytes.
			reader.SetRemaining( reader.ReadInt32() ); // length
			ReadBatteryAndVolume( reader );
			int elapsedMs = reader.ReadInt32();
			if ( elapsedMs < 0 ) throw new AudioServerException( string.Empty +
				"The playback position (" + elapsedMs + ") is invalid." );
			Elapsed = TimeSpan.FromMilliseconds( elapsedMs );
			int durationMs = reader.ReadInt32();
			if ( durationMs < 0 ) throw new AudioServerException( string.Empty +
				"The track duration (" + durationMs + ") is invalid." );
			Duration = TimeSpan.FromMilliseconds( durationMs );
			// Keeps the position inside the track, so progress and remaining time never go
			// negative.
			if ( Elapsed > Duration ) throw new AudioServerException( string.Empty +
				"The playback position (" + elapsedMs + ") is larger than the track duration (" + durationMs + ")." );
			TrackId = reader.ReadString();
			// Both IDs are checked as they are read, so an instance with a malformed track or list
			// ID is never built.
			if ( !Data.Track.IsValidId( TrackId ) ) throw new AudioServerException( string.Empty +
				"The track ID '" + TrackId + "' is invalid." );
			TrackListId = reader.ReadString();
			if ( !Data.TrackList.IsValidId( TrackListId ) ) throw new AudioServerException( string.Empty +
				"The track list ID '" + TrackListId + "' is invalid." );
			reader.VerifyEndOfData();
		}

		private void ReadBatteryAndVolume( StreamReader reader )
		{
			// Battery is read before volume, and each must lie between 0 and 100 inclusive.
			Battery = reader.ReadInt32();
			if ( Battery < 0 || Battery > 100 ) throw new AudioServerException( string.Empty +
				"The battery level (" + Battery + ") is invalid." );
			Volume = reader.ReadInt32();
			if ( Volume < 0 || Volume > 100 ) throw new AudioServerException( string.Empty +
				"The volume level (" + Volume + ") is invalid." );
		}
	}
}
