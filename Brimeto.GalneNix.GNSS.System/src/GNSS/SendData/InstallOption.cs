#region Using directives

using System;

#endregion

namespace Brimeto.GalneNix.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// Install Option Control object for interfacing with the GNSS Data Layer.
    /// </summary>
    public sealed class InstallOption : GNSSSendDataBase, IInstallOption
    {
        /// <summary>
        /// The key is stored exactly as given, including null.
        /// </summary>
        private string m_optionKey;

        /// <summary>
        /// Gets or sets the option key.
        /// </summary>
        public string OptionKey
        {
            get { return m_optionKey; }
            private set { m_optionKey = value; }
        }

        /// <summary>
        /// Initializes a new instance of the InstallOption class. 
        /// </summary>
        public InstallOption(string optionKey)
        {
            OptionKey = optionKey;
        }

        /// <summary>
        /// Keeps a deep copy of the object.
        /// </summary>
        /// <returns>The deep copy.</returns>
        public object Clone()
        {
            return new InstallOption(this);
        }

        private InstallOption(InstallOption other)
            : base(other)
        {
            // Reached after the base constructor has already been handed the same reference.
            if (other == null)
            {
                throw new ArgumentNullException("The specified instance of InstallOption is NULL.");
            }

            OptionKey = other.OptionKey;

        }

    }
}
