using System;

namespace Brimeto.GNSSDirect.Server.v1
{
  /// <summary>
  /// Represents a UserPermissionRequest class.
  /// </summary>
  public class UserPermissionRequest
  {
    /// <summary>
    /// None is the first member, so it is the default value; a request built with the parameterless
    /// constructor asks for None until Request is set.
    /// </summary>
    public enum RequestType { None, Configuration, Operation };

    // The unique identifier for this request)
    private Guid m_UserPermissionRequestIdentifier;
    private RequestType m_UserPermissionRequest;

    /// <summary>
    /// Constructor for the UserPermissionRequest class.
    /// </summary>
    public UserPermissionRequest()
    {}

    /// <summary>
    /// Assigns through the properties, so any rule later added to a setter also applies here.
    /// </summary>
    public UserPermissionRequest(Guid requestIdentifier, RequestType request)
    {
      Identifier = requestIdentifier;
      Request = request;
    }

    public Guid Identifier
    {
      get { return m_UserPermissionRequestIdentifier; }
      set { m_UserPermissionRequestIdentifier = value; }
    }

    public RequestType Request
    {
      get { return m_UserPermissionRequest; }
      set { m_UserPermissionRequest = value; }
    }
  }
}
