using System;

namespace Brimeto.GNSSDirect.Server.v1
{
    /// <summary>
    /// The object you pass to the <see cref="Brimeto.GNSSDirect.Server.v2.ServerProxy"/> InstallOption method.
    /// </summary>
    public class InstallOptionRequest : IServerRequest
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="InstallOptionRequest"/> class.
		/// </summary>
		public InstallOptionRequest()
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallOptionRequest"/> class.
        /// </summary>
        /// <param name="optionKey">The option key.</param>
        /// <exception cref="System.ArgumentNullException">
        /// optionKey - must not be null
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// optionKey - must not be empty String
        /// </exception>
        public InstallOptionRequest(String optionKey)
        {
            // Null is checked first so a null key raises ArgumentNullException. Without this check
            // the next test would catch it and raise the more general ArgumentException.
            if(optionKey == null){
                throw new ArgumentNullException("optionKey - must not be null");
            }
            // By this point only the empty string can match. A key made only of whitespace is
            // still accepted.
            if(String.IsNullOrEmpty(optionKey)){
                throw new ArgumentException("optionKey - must not be empty String");
            }
            // The setter is private, so an instance made with the parameterless constructor keeps
            // a null OptionKey.
            OptionKey = optionKey;
        }

		/// <summary>
		/// Gets the Option Code for acquiring License Rights for use against the Server.
		/// </summary>
		/// <value>The option key.</value>
        public String OptionKey { get; private set; }

    }
}
