/*
 * Sends the manifest to the device and records which of its tracks the device asks for. Run first
 * serializes the manifest into a memory stream, so its byte length can go in the COMA header
 * before the payload. The reply is either RESU, meaning nothing is requested, or REMI followed by
 * track IDs. Each requested ID must be valid, listed in the manifest and not repeated, and
 * MissingTracks exposes the collected IDs read-only.
 */
namespace Com.VelneLia.AudioServer.IO
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.IO;
  using Com.VelneLia.AudioServer.Data;

  #endregion

  internal sealed class ManifestTransaction : Transaction
  {
    #region Fields

    private readonly Manifest manifest;
    private readonly List<string> missingTracks = new List<string>();

    #endregion

    #region Constructors

    public ManifestTransaction(Manifest manifest)
    {
      // If construction fails, the partly built transaction is disposed before the exception is
      // rethrown.
      try
      {
        if (null == manifest)
        {
          throw new ArgumentNullException("manifest");
        }

        this.manifest = manifest;
        MissingTracks = missingTracks.AsReadOnly();
      }
      catch
      {
        Dispose();
        throw;
      }
    }

    #endregion

    #region Properties

    public IList<string> MissingTracks
    {
      get;
      private set;
    }

    #endregion

    #region Methods

    protected override void Run()
    {
      // Cleared so that running again does not keep IDs from an earlier response.
      missingTracks.Clear();

      using (var writer = NewWriter())
      {
        using (var stream = new MemoryStream())
        {
          manifest.WriteTo(stream);
          writer.WriteHeader("COMA", (int)stream.Length);
          writer.Write(stream.ToArray());
        }
      }

      using (var reader = NewReader())
      {
        string name = reader.ReadHeaderName();

        switch (name)
        {
          case "RESU":
            reader.ReadInt32(0);
            break;

          case "REMI":
            // The first int32 is the payload byte count passed to SetRemaining, and the second is
            // the number of IDs, which must be at least 1; for example, a count of 3 reads exactly
            // three strings before the end-of-data check.
            reader.SetRemaining(reader.ReadInt32());
            int count = reader.ReadInt32();

            if (count <= 0)
            {
              throw new AudioServerException(string.Empty +
                "Invalid number of requested tracks (" + count + ").");
            }

            while (count-- > 0)
            {
              string id = reader.ReadString();

              if (!Track.IsValidId(id))
              {
                throw new AudioServerException(string.Empty +
                  "The requested track ID '" + id + "' is invalid.");
              }

              if (!manifest.Tracks.Contains(id))
              {
                throw new AudioServerException(string.Empty +
                  "The requested track ID '" + id + "' is not found in the manifest.");
              }

              if (missingTracks.Contains(id))
              {
                throw new AudioServerException(string.Empty +
                  "The requested track ID '" + id + "' was sent multiple times.");
              }

              missingTracks.Add(id);
            }

            reader.VerifyEndOfData();
            break;

          default:
            throw new AudioServerException(string.Empty +
              "Invalid response code '" + name + "'.");
        }
      }
    }

    #endregion
  }
}
