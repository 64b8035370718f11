using Explorer.Jam.Model;

namespace Explorer.Jam.Model.Mps
{
  /// <summary>
  /// The portal's answer to GetJamcRegistration. Connector is null when nothing is registered.
  /// </summary>
  public class GetJamcRegistrationResponse : BaseResponse
  {
    public Connector Connector { get; set; }
  }
}
