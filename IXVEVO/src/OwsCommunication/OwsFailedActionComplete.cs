using IXVEVO.OwsCommunication;
using Newtonsoft.Json;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// This class is sent to HOST when action state machine is complete.
  /// Most fields are null in the payload
  /// result field is for SUCCESS or FAILURE
  /// </summary>
  public class OwsFailedActionComplete
  {
    [JsonProperty("command")]
    public OwsAction Command { get; set; }

    [JsonProperty("result")]
    public CompletionCodeEnum Result { get; set; }

    [JsonProperty("stillOpen")]
    public bool StillOpen { get; set; }

    /// <summary>
    /// Declare all non-nullable params up front, and nullable params last in the ctor
    /// Implicit declaration of non-nullable settings through ctor
    /// </summary>

    public OwsFailedActionComplete(OwsAction command, CompletionCodeEnum result)
    {
      Command = command;
      Result = result;
      StillOpen = true;
    }

    public OwsFailedActionComplete(OwsAction command, CompletionCodeEnum result, bool open)
    {
      Command = command;
      Result = result;
      StillOpen = open;
    }

  }
}
