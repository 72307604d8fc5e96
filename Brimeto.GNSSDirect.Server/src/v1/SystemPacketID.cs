namespace Brimeto.GNSSDirect.Server.v1
{
	/*	system-reserved constants	*/

	public enum SystemPacketID : ushort
	{
		None = 0,

		/*	server sends a Ping to a client to keep alive, and it should receive
		 *	a PingResponse from them.
		 *	
		 *	clients send a Ping to the server to keep alive, and they should receive
		 *	a PingResponse from the server.
		 */
		Ping = 1,
		/// <summary>
		/// A missing reply is the sign that the other side is gone; IPacketDataHandler raises
		/// PingResponseReceived when one arrives.
		/// </summary>
		PingResponse = 2,

		/*	server-to-client asks client to authorize with the user
		 *	about accessing a resource (using a URI)
		 */
		RequestAuthorization = 3,

		/*	client-to-server returns the authorized answer */ 
		AuthorizationResponse = 4,

		/*	similar to AuthorizationResponse, but mainly just a helpful return
		 *	value when in ideal world, so that AuthorizationResponse doesn't have
		 *	to respond with 'no' all the time.
		 */
		UnauthorizedAccessResponse = 5,

		/*	server-to-client; tell a client to just plain go away
		 *	when it is possible
		 */
		RequestClientClose = 6,
	}
}

namespace Brimeto.GNSSDirect.Server.v2
{
	/*	system-reserved constants	*/

	public enum SystemPacketID : ushort
	{
		None = 0,

		Ping = 1,
		PingResponse = 2,

		RequestAuthorization = 3,

		AuthorizationResponse = 4,

		UnauthorizedAccessResponse = 5,

		RequestClientClose = 6,
	}
}
