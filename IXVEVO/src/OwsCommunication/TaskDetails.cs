using IXVEVO.OwsCommunication;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.OwsCommunication
{
  /// <summary>
  /// This class is used to track multiple task details
  /// </summary>
  public class TaskDetails
  {
    public OwsAction action { get; set; }
    public TaskStatusEnum currentStatus { get; set; }
    public TaskContinueEnum nextStatus { get; set; }
    public Task task { get; set; }
    public CancellationTokenSource cts { get; set; }
  }
}
