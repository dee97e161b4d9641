namespace Com.VelneLia.AudioServer.IO
{
	/// <summary>
	/// Provides a response status of any server command reception.
	/// </summary>
	internal interface IStatusResponseProvider
	{
		/// <summary>
		/// Gets the response status by its content.
		/// </summary>
		StatusResponse StatusResponse
		{
			 get;
		}
	}
}
