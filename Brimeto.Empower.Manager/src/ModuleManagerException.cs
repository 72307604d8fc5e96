namespace Brimeto.Empower.Manager
{
    using System;

    /// <summary>
    /// Thrown when the module manager service cannot be reached or cannot answer a request.
    /// </summary>
    public class ModuleManagerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of ModuleManagerException
        /// </summary>
        /// <param name="message">Text telling what failed</param>
        public ModuleManagerException(string message)
            : base(message)
        {
        }
    }
}
