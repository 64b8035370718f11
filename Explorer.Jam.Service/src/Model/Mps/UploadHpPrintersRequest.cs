using System.Collections.Generic;

namespace Explorer.Jam.Model.Mps
{
  /// <summary>
  /// The body of the portal's UploadJamcHpPrinters call: who sends it, the connector's state and
  /// the printers with what was collected for them.
  /// </summary>
  public class UploadHpPrintersRequest
  {
    public string CustomerCode { get; set; }

    public string ExplorerDataIdentifier { get; set; }

    public string JamConnectorId { get; set; }

    public string JamConnectorVersion { get; set; }

    public string JamConnectorStatus { get; set; }

    public string ExplorerJamVersion { get; set; }

    public IList<DeviceIdentifier> HpPrinters { get; set; }

    /// <summary>
    /// The portal files an upload under its customer and identifier, and the status is what it
    /// reports, so none of the three may be empty.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return !string.IsNullOrEmpty(CustomerCode) && !string.IsNullOrEmpty(ExplorerDataIdentifier) && !string.IsNullOrEmpty(JamConnectorStatus);
      }
    }
  }
}
