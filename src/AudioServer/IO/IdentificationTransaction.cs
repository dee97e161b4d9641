/*
 * Asks the device for its identity by sending a COID header with no payload, then reads a REID
 * reply carrying one ID string. An ID that fails Device.IsValidId is dropped to null, which makes
 * IsNewDevice true.
 */
namespace Com.VelneLia.AudioServer.IO
{
  #region Using Directives

  using Com.VelneLia.AudioServer.Data;

  #endregion

  internal sealed class IdentificationTransaction : Transaction
  {
    #region Properties

    public string Id
    {
      get;
      private set;
    }

    public bool IsNewDevice
    {
      get
      {
        return string.IsNullOrEmpty(Id);
      }
    }

    #endregion

    #region Methods

    protected override void Run()
    {
      Id = null;

      using (var writer = NewWriter())
      {
        writer.WriteHeader("COID", 0);
      }

      using (var reader = NewReader())
      {
        reader.ReadHeader("REID");
        Id = reader.ReadString();
        reader.VerifyEndOfData();

        if (!Device.IsValidId(Id))
        {
          Id = null;
        }
      }
    }

    #endregion
  }
}
