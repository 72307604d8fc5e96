using System;

namespace Brimeto.GalneNix.Core
{
    /// <summary>
    /// Small general helpers with no frame-specific state.
    /// </summary>
    public static class Helpers
    {
        #region Methods

        /// <summary>
        /// Disposes the specified disposable.
        /// </summary>
        /// <typeparam name="T">Type of IDisposable</typeparam>
        /// <param name="disposable">The disposable.</param>
        /// <returns>Reference to just disposed class</returns>
        /// <remarks>
        /// This should be called in the finalizer if the caller has fully implemented the
        /// <see cref="System.IDisposable" /> interface.
        /// </remarks>
        public static T Dispose<T>(T disposable) where T : IDisposable
        {
            if (disposable != null)
            {
                disposable.Dispose();
                // Only the local copy is cleared. The caller's variable changes only through the
                // return value.
                disposable = default(T);
            }

            return disposable;
        }
        #endregion Methods
    }
}
