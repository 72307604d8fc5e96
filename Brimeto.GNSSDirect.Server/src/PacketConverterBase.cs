/*
 * Base for packet converters: it fixes the API version at construction, frames payloads through
 * PacketFramer, and offers argument checks and logging asserts. The CheckArgument and
 * CheckArguments methods throw ArgumentNullException for null and ArgumentException for an empty
 * byte array. Assert and AssertFail only log a warning and never throw, so a converter carries on
 * after a failed check.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.GalneNix.Core;

namespace Brimeto.GNSSDirect.Server
{
    public abstract class PacketConverterBase
    {
        protected readonly byte _apiVersion;

        public PacketConverterBase(byte apiVersion)
        {
            _apiVersion = apiVersion;
        }

        /// <summary>
        /// Every packet carries the version given to the constructor, and framing errors are logged
        /// and then rethrown unchanged.
        /// </summary>
        protected virtual byte[] ToPacket(ushort id, byte[] data)
        {
            try
            {
                return PacketFramer.CreatePacket(id, _apiVersion, data);
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(PacketConverterBase)).Error(ex.Message, ex);
                throw;
            }
        }

        protected void CheckArgument(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length == 0)
            {
                throw new ArgumentException("data must not be empty");
            }
        }

        protected void CheckArgument(object dataObject)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject");
            }
        }

        protected void CheckArguments(Stream stream, byte[] data)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length == 0)
            {
                throw new ArgumentException("data must not be empty");
            }
        }

        protected void CheckArguments(Stream stream, object dataObject)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (dataObject == null)
            {
                throw new ArgumentNullException("dataObject");
            }
        }

        /// <summary>
        /// Only when the condition is false does it format with the invariant culture and log
        /// "title: message" as a warning. A malformed format string still throws FormatException
        /// from string.Format.
        /// </summary>
        protected void Assert(bool condition, string title, string messageFormat, params object[] arguments)
        {
            if (!condition)
            {
                string message = string.Format(CultureInfo.InvariantCulture, messageFormat, arguments);
                Log.Instance<PacketConverterBase>(this).Warn(title + ": " + message);
            }
        }

        protected void AssertFail(string title, string messageFormat, params object[] arguments)
        {
            Assert(condition: false, title, messageFormat, arguments);
        }

        /// <summary>
        /// The form without a title takes the converter's type name as title.
        /// </summary>
        protected void AssertFail(string messageFormat, params object[] arguments)
        {
            Assert(condition: false, GetType().Name, messageFormat, arguments);
        }
    }
}
