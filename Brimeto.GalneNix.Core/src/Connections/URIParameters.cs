/*
 * Turns a Uri's host, port and path into a dictionary of settings. It joins them into one
 * colon-separated string, then reads each piece as either a positional value or a key=value pair.
 * Returns null when that string is empty.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Core.Connections
{
    public static class UriParameters
    {
        public const String Delimiter = "://";

        public static IDictionary<String, String> Parse(Uri uri)
        {
            String url = String.Empty;
            if (!String.IsNullOrEmpty(uri.Host))
            {
                url += uri.Host;
            }

            if (uri.Port != -1)
            {
                // The port is wrapped in colons so it forms its own piece, and the path starts a
                // new one.
                url = url + ":" + uri.Port + ":";
            }

            url += uri.AbsolutePath;

            if (String.IsNullOrEmpty(url))
                return null;

            IDictionary<String, String> retval = new IndexedDictionary<String, String>();
            String[] pairs = url.Split(':');
            String[] vals = null;
            Int32 ordinal = 0;

            foreach (String pair in pairs)
            {
                if (String.IsNullOrEmpty(pair)) continue;

                vals = Uri.UnescapeDataString(pair).Split('=');
                if ((vals == null) || (vals.Length <= 0))
                    continue;

                // A piece with no '=' is stored under "$" plus a running count. For
                // "dev:1234:/a=B" this gives $1=dev, $2=1234 and key "/a" with value B, since the
                // path keeps its leading slash.
                if (vals.Length == 1)
                {
                    ordinal += 1;

                    String val = vals[0];
                    if (String.IsNullOrEmpty(val))
                        continue;

                    retval[String.Format("${0}", ordinal)] = val;

                    continue;
                }

                // Keys are lower-cased and values kept as given. Text after a second '=' is
                // dropped, and a repeated key keeps its last value.
                retval[vals[0].ToLowerInvariant()] = vals[1];
            }

            return retval;
        }
    }
}
