/*
 * Turns replay connection parameters into a canonical identifier Uri and opens the file that the
 * identifier names as a read-only stream for a GNSSReplayConnection. Both Create overloads go
 * through ToIdentifier, which builds the identifier text with GetIdentifier; the Uri overload
 * first checks the Uri against the shared scheme and parses its parameters. The file path is then
 * taken from a LocalPath. The scheme is built once in the static constructor and backs
 * SupportedSchemes and DefaultScheme for every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.GalneNix.Core.Connections;
using Brimeto.GalneNix.Connections.Schemes;

namespace Brimeto.GalneNix.Connections.Replay
{ 

    public class GNSSReplayConnectionFactory : IConnectionFactory, Brimeto.GalneNix.Core.Connections.Schemes.IConnectionScheme
    {
        private static ConnectionScheme scheme;

        public static ConnectionScheme Scheme
        {
            get { return scheme;  }
        }

        public System.Collections.Generic.IEnumerable<string> SupportedSchemes
        {
            get { return scheme.SupportedSchemes; }
        }

        public string DefaultScheme
        {
            get { return scheme.DefaultScheme; }
        }

        /// <summary>
        /// Throws UriFormatException when the scheme check fails or the identifier has an empty
        /// local path. FileShare.ReadWrite lets the file be read while another process still has it
        /// open for writing, and the stream is handed to the new connection.
        /// </summary>
        public IConnection Create(Uri connectionUri)
        {
            Uri connId = this.ToIdentifier(connectionUri);
            if (connId == null)
                throw new UriFormatException("Argument can not be NULL!");
            if (connId.LocalPath.Length < 1)
            {
                throw new UriFormatException("The specified Connetion Uri is not well formed!");
            }

            // LocalPath is the file path the identifier names, so "replay:file=/log.bin" opens "/log.bin".
            string path = connId.LocalPath;

            FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new GNSSReplayConnection(fs, true);
        }

        /// <summary>
        /// Starts from parameters, so no scheme check is made. The path is rebuilt from a fresh
        /// identifier Uri, and if it begins with a colon and two backslashes those three characters
        /// are removed; the Substring call needs a path of at least three characters.
        /// </summary>
        public IConnection Create(System.Collections.Generic.IDictionary<string, string> uriParameters)
        {
            Uri connectionUri = this.ToIdentifier(uriParameters);
            if (connectionUri == null)
                throw new UriFormatException("Argument can not be NULL!");
            if (connectionUri.LocalPath.Length < 1)
            {
                throw new UriFormatException("The specified Connetion Uri is not well formed!");
            }

            string uriEncoded = this.DefaultScheme + "://"+ GetIdentifier(uriParameters);
            string path = new Uri(uriEncoded).LocalPath;
            if (String.Compare(path.Substring(0, 3), ":\\\\") == 0)
            {
                path = path.Substring(3);
            }

            FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new GNSSReplayConnection(fs, true);
        }

        /// <summary>
        /// Returns a canonical identifying Uri for the connection given a connection Uri.
        /// </summary>
        /// <param name="connectionUri"></param>
        /// <returns></returns>
        /// <remarks>Two Uris will be considered the same if the parameters are the same.</remarks>
        public Uri ToIdentifier(Uri connectionUri)
        {
            // A Uri that the scheme rejects throws before its parameters are parsed.
            if (!scheme.IsValid(connectionUri))
            {
                throw new UriFormatException("The specified Connetion Uri is not well formed!");
            }
            return this.ToIdentifier(UriParameters.Parse(connectionUri));
        }

        /// <summary>
        /// Returns a canonical identifying Uri for the connection given a collection of connection Uri parameters.
        /// </summary>
        /// <param name="uriParameters"></param>
        /// <returns></returns>
        /// <remarks>Two Uris will be considered the same if the parameters are the same.</remarks>
        public Uri ToIdentifier(System.Collections.Generic.IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
                throw new ArgumentNullException();

            string identifier = this.DefaultScheme + "://" + GetIdentifier(uriParameters);
            return new Uri(identifier);
        }

        /// <summary>
        /// Returns a display name for the connection given a collection of connection Uri parameters.
        /// </summary>
        /// <param name="uriParameters"></param>
        /// <returns></returns>
        public string FriendlyName(System.Collections.Generic.IDictionary<string, string> uriParameters)
        {
            if (uriParameters == null)
                throw new ArgumentNullException("");

            // Uses the same identifier text as ToIdentifier inside fixed prefix and suffix text;
            // no Uri is built, so the text is not checked as one.
            string identifier = this.DefaultScheme + "://" + GetIdentifier(uriParameters);
            return "UtilToolz: " + identifier + " (Temp location)";
        }

        /// <summary>
        /// Concatenates, in the dictionary's enumeration order, the values of a key equal to file
        /// in any case and of keys made of file plus one digit. Each such value is followed by two
        /// backslashes when there is more than one parameter, and a two-character file value also
        /// gets a colon and backslash. One-letter keys with a value add only the key and an equals
        /// sign; other keys add nothing.
        /// </summary>
        private string GetIdentifier(System.Collections.Generic.IDictionary<string, string> uriParameters)
        {
            string identifier = String.Empty;
            foreach (KeyValuePair<string, string> kvp in uriParameters)
            {
                if (String.Compare(kvp.Key, "file", true) == 0)
                {
                    identifier += kvp.Value;
                    if (kvp.Value.Length == 2)
                    {
                        identifier += ":\\";
                    }
                    if (uriParameters.Count > 1)
                    {
                        identifier += "\\\\";
                    }
                }
                else
                {
                    int id;
                    if (!String.IsNullOrEmpty(kvp.Value) && kvp.Key.Length == 1)
                    {
                        identifier = identifier + kvp.Key + "=";
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(kvp.Value) && kvp.Key.Length == 5 && kvp.Key.Substring(0, 4).Equals("file") && Int32.TryParse(kvp.Key.Substring(4, 1), out id))
                        {
                            identifier += kvp.Value;
                            if (uriParameters.Count > 1)
                            {
                                identifier += "\\\\";
                            }
                        }
                    }
                }
            }
            // Drops one trailing separator. For file set to a and file2 set to b, enumerated in
            // that order, the loop builds a, two backslashes, b, two backslashes, and this removes
            // the last pair.
            if (identifier.Length >= 2)
            {
                string tr = identifier.Substring(identifier.Length - 2);
                if (tr.Equals("&&") || tr.Equals("\\\\"))
                {
                    identifier = identifier.Substring(0, identifier.Length - 2);
                }
            }
            return identifier;
        }

        /// <summary>
        /// Registers replay as the only scheme before any member of the class is used.
        /// </summary>
        static GNSSReplayConnectionFactory()
        {
            scheme = new ConnectionScheme(new string[] { "replay" });
        }
    }
}
