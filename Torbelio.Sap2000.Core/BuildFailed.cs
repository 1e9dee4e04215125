using System;
using System.Collections.Generic;

namespace Torbelio.Sap2000
{
    /// <summary>
    /// Raised by the connector when a build stops short, so the reply can carry every
    /// problem instead of the first one.
    /// </summary>
    public sealed class BuildFailed : Exception
    {
        public List<string> Problems { get; }

        public BuildFailed( string message, List<string> problems )
            : base( message )
        {
            // A null list becomes an empty one, so Problems is never null.
            Problems = problems ?? new List<string>();
        }
    }
}
