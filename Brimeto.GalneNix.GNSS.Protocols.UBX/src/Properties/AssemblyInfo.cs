using System.Runtime.CompilerServices;

// The tests drive the framing, the frame writer and the polling host, which are internal like
// every class of this part.
[assembly: InternalsVisibleTo("GNSSDirect.Tests")]
