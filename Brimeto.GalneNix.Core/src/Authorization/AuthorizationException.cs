/*
 * An Exception subtype that adds no message, fields or behavior.
 */
using System;

namespace Brimeto.GalneNix.Core.Authorization
{
    public class AuthorizationException : Exception
    {
        public AuthorizationException()
        {
     
        }
    }
}
