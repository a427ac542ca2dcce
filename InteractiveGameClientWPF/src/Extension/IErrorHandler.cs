/*
 * Callback that receives exceptions the async commands catch, in place of logging.
 */
using System;

namespace InteractiveGameClientWPF.Extension;

public interface IErrorHandler
{
    void HandleError(Exception ex);
}
