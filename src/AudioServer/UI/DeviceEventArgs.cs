/*
 * Event data carrying one device ID. Handlers can rely on it being non-null and passing
 * Device.IsValidId, because any other value throws at construction.
 */
using System;

namespace Com.VelneLia.AudioServer.UI
{
	//---------------------------------------------------------------------
	//	class DeviceEventArgs
	//---------------------------------------------------------------------

	internal sealed class DeviceEventArgs : EventArgs
	{
		public DeviceEventArgs( string deviceId )
		{
			if ( deviceId == null ) throw new ArgumentNullException( "deviceId" );
			if ( !Data.Device.IsValidId( deviceId ) ) throw new AudioServerException( string.Empty +
				"The specified device ID '" + deviceId + "' is invalid." );
			DeviceId = deviceId;
		}

		// Properties

		public string DeviceId { get; private set; }
	}
}
