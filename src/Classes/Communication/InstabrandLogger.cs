/*
 * Adapts the program's second ILog interface to log4net the same way as ApiLogger: at every level,
 * each overload passes the message and any exception through and drops the tag.
 */
using System;
using Dracoon.Sdk;
using Dracoon.Instabrand.Interfaces;
using log4net;
using System.Reflection;

namespace MELNORIX.Classes.Communication
{

    public class InstabrandLogger : Dracoon.Instabrand.Interfaces.ILog
    {
        /// <summary>
        /// The logger is named after InstabrandLogger rather than ApiLogger, so log4net
        /// configuration can set levels or appenders for the two sources separately.
        /// </summary>
        private static readonly log4net.ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Debug(string tag, string message)
        {
            LOG.Debug(message);
        }

        /// <summary>
        /// The exception goes to log4net as its own argument, so appenders render it after the
        /// message instead of inside it.
        /// </summary>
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
