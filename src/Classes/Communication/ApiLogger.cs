/*
 * Adapts the SDK's logging interface to log4net: each method forwards its message, plus any
 * exception, to the same-level call on one static logger that all instances share.
 */
using System;
using Dracoon.Sdk;
using Dracoon.Instabrand.Interfaces;
using log4net;
using System.Reflection;

namespace MELNORIX.Classes.Communication
{

    public class ApiLogger : Dracoon.Sdk.ILog
    {
        /// <summary>
        /// Runs in the static initializer, so GetCurrentMethod's declaring type is this class and
        /// the logger takes its name.
        /// </summary>
        private static readonly log4net.ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The tag is ignored in every overload, so log output cannot tell callers' tags apart.
        /// </summary>
        public void Debug(string tag, string message)
        {
            LOG.Debug(message);
        }

        public void Debug(string tag, string message, Exception e)
        {
            LOG.Debug(message, e);
        }

        public void Error(string tag, string message)
        {
            LOG.Error(message);
        }

        public void Error(string tag, string message, Exception e)
        {
            LOG.Error(message, e);
        }

        public void Info(string tag, string message)
        {
            LOG.Info(message);
        }

        public void Info(string tag, string message, Exception e)
        {
            LOG.Info(message, e);
        }

        public void Warn(string tag, string message)
        {
            LOG.Warn(message);
        }

        public void Warn(string tag, string message, Exception e)
        {
            LOG.Warn(message, e);
        }
    }

}
