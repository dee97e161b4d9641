namespace Com.VelneLia.AudioServer.IO
{
	/// <summary>
	/// Defines the state of playback.
	/// </summary>
	internal enum PlaybackState
	{
		/// <summary>
		/// Cannot determine the state.
		/// </summary>
		Unknown,

		/// <summary>
		/// Playback is paused.
		/// </summary>
		Paused,

		/// <summary>
		/// Sound is currently playing.
		/// </summary>
		Playing,

		/// <summary>
		/// Sound is not playing.
		/// </summary>
		Stopped
	}
}
