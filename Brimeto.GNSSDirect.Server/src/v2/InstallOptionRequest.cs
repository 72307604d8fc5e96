/*
 * Carries an option key as a server request. The parameterised constructor rejects a missing or
 * empty key, while the parameterless one leaves OptionKey null.
 */
using System;

namespace Brimeto.GNSSDirect.Server.v2
{
    public class InstallOptionRequest : IServerRequest
    {
        public string OptionKey
        {
            get { return optionKey; }
            private set { optionKey = value; }
        }
        private string optionKey;

        public InstallOptionRequest()
        {
        }

        public InstallOptionRequest(string optionKey)
        {
            if (optionKey == null)
            {
                throw new ArgumentNullException("optionKey");
            }

            // Null was already handled above, so this test only catches an empty key and reports
            // it with ArgumentException instead of ArgumentNullException.
            if (string.IsNullOrEmpty(optionKey))
            {
                throw new ArgumentException("optionKey cannot be empty");
            }

            OptionKey = optionKey;
        }
    }
}
