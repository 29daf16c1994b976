/*
 * Provides an IDisposable base class whose Dispose frees nothing and only tells the garbage
 * collector to skip finalization.
 */
using System;

namespace SYSALIN.ApprovalCenterMiddleWare.BAL.Base
{
    public class BaseBAL : IDisposable
    {
        #region Constructor
        public BaseBAL()
        {
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            // This only has an effect if a derived class declares a finalizer.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
