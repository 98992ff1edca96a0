using System;
using System.Collections.Specialized;
using System.Diagnostics;

namespace RALVEVEL.Common.ExceptionManagement
{
    /// <summary>
    /// Records exceptions in the trace and hands them back, so the caller can show the message.
    /// </summary>
    public static class ExceptionManagement
    {
        public static Exception Publish(Exception ex, NameValueCollection additionalInfo = null)
        {
            Trace.TraceError(ex.ToString());
            if (additionalInfo != null)
            {
                foreach (string key in additionalInfo.AllKeys)
                    Trace.TraceError("{0}: {1}", key, additionalInfo[key]);
            }
            return ex;
        }
    }
}
