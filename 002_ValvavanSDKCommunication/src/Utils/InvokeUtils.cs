using Valvavan.SDK.Communication.Logging;
using System;

namespace Valvavan.SDK.Communication.Utils
{
    public static class InvokeUtils
    {
        /// <summary>
        /// Raises the event; an exception from a subscriber is logged, not passed on.
        /// </summary>
        public static void SafeInvoke<T>(this EventHandler<T> handler, object sender, T args, Logger log)
        {
            try
            {
                handler?.Invoke(sender, args);
            }
            catch (Exception ex)
            {
                log?.WriteLine(ex);
            }
        }
    }
}
