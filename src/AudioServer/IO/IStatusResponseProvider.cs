namespace Com.VelneLia.AudioServer.IO
{
	/// <summary>
	/// Provides the status response that a device sent back for a command.
	/// </summary>
	internal interface IStatusResponseProvider
	{
		/// <summary>
		/// Gets the status response.
		/// </summary>
		StatusResponse StatusResponse
		{
			 // Consumers can only read the response and cannot assign one through this interface.
			 get;
		}
	}
}
