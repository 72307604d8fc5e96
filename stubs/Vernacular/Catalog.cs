// Stands in for Vernacular's Catalog (the localisation library is not served by the NuGet
// registry). Only the members the UI invoker calls: the installed Implementation,
// GetString with and without a translator comment, and Format.
using System;
using System.Globalization;

namespace Vernacular
{
    public abstract class Catalog
    {
        /// <summary>
        /// The catalog that looks up translations; the application installs it at start-up.
        /// </summary>
        public static Catalog Implementation { get; set; }

        /// <summary>
        /// Returns the translation of the message, or the message itself when no catalog is
        /// installed or the catalog holds no translation for it.
        /// </summary>
        public static string GetString( string message )
        {
            return GetString( message, null );
        }

        /// <summary>
        /// As GetString(message); the comment only tells translators about the message.
        /// </summary>
        public static string GetString( string message, string comment )
        {
            string translated = Implementation == null ? null : Implementation.CoreGetString( message );
            return translated ?? message;
        }

        /// <summary>
        /// Fills the placeholders of a (translated) format string in the current culture.
        /// </summary>
        public static string Format( string format, params object[] args )
        {
            return String.Format( CultureInfo.CurrentCulture, format, args );
        }

        /// <summary>
        /// Returns the translation of the message, or null when there is none.
        /// </summary>
        protected abstract string CoreGetString( string message );
    }
}
