// Stands in for Vernacular's ResourceCatalog (the localisation library is not served by the NuGet
// registry): a Catalog that reads translations through a resource look-up the application gives
// it, e.g. ResourceManager.GetString. The resource id of a message is the message text itself.
using System;

namespace Vernacular
{
    public class ResourceCatalog : Catalog
    {
        /// <summary>
        /// Returns the resource string stored under an id, or null when there is none.
        /// </summary>
        public Func<string, string> GetResourceById { get; set; }

        protected override string CoreGetString( string message )
        {
            return GetResourceById == null ? null : GetResourceById( message );
        }
    }
}
