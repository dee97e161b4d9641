/*
 * Sends a request naming one device and reads back the reply. The ID is checked on construction,
 * so Run only ever sends a well-formed ID. Run writes a header with the payload length and then
 * the payload, then requires the reply header and no further data.
 */
using System;
using System.IO;

namespace Com.VelneLia.AudioServer.IO
{
	//---------------------------------------------------------------------
	//	class ResetDeviceTransaction
	//---------------------------------------------------------------------

	internal sealed class ResetDeviceTransaction : Transaction
	{
		private readonly string deviceId;

		public ResetDeviceTransaction( string deviceId )
		{
			if ( deviceId == null ) throw new ArgumentNullException( "deviceId" );
			if ( !Data.Device.IsValidId( deviceId ) ) throw new AudioServerException( string.Empty +
				"The specified device ID '" + deviceId + "' is invalid." );
			this.deviceId = deviceId;
		}

		// Overrides

		protected override void Run()
		{
			using ( StreamWriter writer = NewWriter() )
			{
				using ( MemoryStream data = new MemoryStream() )
				{
					// The payload is written to memory first so its length is known for the
					// header. The inner using ends before the length is read, so the payload is
					// complete by then.
					using ( StreamWriter dataWriter = new StreamWriter( data ) )
					{
						dataWriter.Write( this.deviceId );
					}
					writer.WriteHeader( "CORD", (int)data.Length );
					writer.Write( data.ToArray() );
				}
			}
			using ( StreamReader reader = NewReader() )
			{
				// A reply with any other header, or with data left over, is rejected by these
				// reader checks.
				reader.ReadHeader( "RESU" );
				reader.VerifyEndOfData();
			}
		}
	}
}
