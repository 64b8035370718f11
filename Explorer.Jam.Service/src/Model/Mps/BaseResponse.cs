using System.Collections.Generic;

namespace Explorer.Jam.Model.Mps
{
  /// <summary>
  /// The portal's answer to every call. A false IsValid comes with its Errors.
  /// </summary>
  public class BaseResponse
  {
    public bool IsValid { get; set; }

    /// <summary>
    /// Only written to the log, as JSON.
    /// </summary>
    public List<object> Errors { get; set; }

    public string ReturnValue { get; set; }
  }
}
