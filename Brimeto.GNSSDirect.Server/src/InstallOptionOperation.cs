/*
 * Describes a receiver operation that installs an option given by a key. It is marked as an
 * extension, and its text shows the key, or NULL when no key was given.
 */
using System.Globalization;
using Brimeto.GNSSDirect.Server;

namespace Brimeto.GNSSDirect.Server
{
    public class InstallOptionOperation : ReceiverOperation
    {
        #region Properties

        public string OptionKey { get; private set; }

        #endregion

        #region Constructors

        public InstallOptionOperation(string optionKey) : base(ReceiverOperationType.InstallOption, true)
        {
            OptionKey = optionKey;
        }

        #endregion

        #region Overridden methods

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Operation: {0}, Option Key: {1}", Operation, OptionKey ?? "NULL");
        }
        #endregion

    }
}
