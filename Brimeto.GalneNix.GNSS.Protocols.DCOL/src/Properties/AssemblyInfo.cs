using System.Runtime.CompilerServices;

// The tests read the receiver report parser, which is internal like every class of this part.
[assembly: InternalsVisibleTo("GNSSDirect.Tests")]
