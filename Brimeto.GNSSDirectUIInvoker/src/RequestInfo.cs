using System.Collections.Generic;
using System.Threading;

namespace Brimeto.GNSSDirectUIInvoker
{
  public abstract class RequestInfo
  {
    public string RequestingAppName { get; set; }

    public string ReceiverName { get; set; }

    /// <summary>
    /// AllowId and DenyId start as null. The permission form calls Set on them, so the caller must
    /// supply both handles before showing it.
    /// </summary>
    public EventWaitHandle AllowId { get; set; }

    public EventWaitHandle DenyId { get; set; }

    public RequestInfo()
    {
      RequestingAppName = string.Empty;
      AllowId = null;
      DenyId = null;
    }
  }

  public class OperationRequestInfo : RequestInfo
  {
    public ReceiverOperationType ReceiverOperation { get; set; }
  }

  public class ConfigurationRequestInfo : RequestInfo
  {
    public List<string> AffectedApplications { get; private set; }

    public ConfigurationRequestInfo()
    {
      AffectedApplications = new List<string>();
    }
  }
}
