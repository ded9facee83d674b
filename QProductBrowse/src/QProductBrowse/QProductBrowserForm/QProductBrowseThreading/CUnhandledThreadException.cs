/*
 * Exception type adding no members; each constructor just forwards its arguments to
 * System.Exception.
 */
using System;

namespace QProductBrowse.QProductBrowserForm.QProductBrowseThreading
{
    class CUnhandledThreadException : Exception
    {
        public CUnhandledThreadException() : base() { }
        public CUnhandledThreadException(string message) : base(message) { }
        /// <summary>
        /// The wrapped exception stays reachable through InnerException, with its own type and
        /// stack trace.
        /// </summary>
        public CUnhandledThreadException(string message, Exception inner) : base(message, inner) { }
    }
}
