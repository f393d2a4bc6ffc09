/*
 * Declares a callback that receives an exception to handle or report.
 */
using System;

namespace Ralsalio.Custom
{
    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }
}
