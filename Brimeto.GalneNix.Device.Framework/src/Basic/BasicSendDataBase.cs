using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.Device.Framework.Frame;

namespace Brimeto.GalneNix.Device.Framework.Basic
{
    /// <summary>
    /// The Base class for all basic send data objects.
    /// </summary>
    public abstract class BasicSendDataBase : PublishableBase, IBasicData, IBasicSendData
    {
        #region Constructors and Destructors
        /// <summary>
        /// Default constructor
        /// </summary>
        protected BasicSendDataBase()
        {
        }


        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">A reference to the object being copied.</param>
        protected BasicSendDataBase(BasicSendDataBase other)
        {
        }
        #endregion
        #region Abstract Methods

        /// <summary>
        /// Returns the framed bytes for this command; callers skip sending when the result is null
        /// or not valid.
        /// </summary>
        public abstract IFrameSendData ConstructFrame();
        #endregion
    }
}
