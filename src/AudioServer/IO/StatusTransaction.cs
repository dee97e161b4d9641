/*
 * Sends a "COST" header with a zero argument, then parses the reply from the input stream into
 * StatusResponse.
 */
namespace Com.VelneLia.AudioServer.IO
{
    internal sealed class StatusTransaction : Transaction, IStatusResponseProvider
    {
        public StatusResponse StatusResponse { get; private set; }

        protected override void Run()
        {
            // Cleared first so a run that throws leaves no stale response from an earlier run.
            StatusResponse = null;

            using (StreamWriter writer = NewWriter())
            {
                writer.WriteHeader("COST", 0);
            }

            StatusResponse = new StatusResponse(StreamIn);
        }
    }
}
