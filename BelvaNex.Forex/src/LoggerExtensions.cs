/*
 * Logs an exception at a chosen NLog level: each public wrapper fixes the level and calls
 * DumpException inside a catch-all, so a failure while logging never reaches the caller.
 * DumpException first logs the caller's message, then picks a format by exception type: an
 * AggregateException is flattened and each inner exception is logged tab-indented, a
 * SocketException adds its socket error code, and anything else gets its message. Stack traces are
 * written only when includeStackTrace is true.
 */
using NLog;
using System;
using System.Net.Sockets;

namespace BelvaNex.Forex;

public static class LoggerExtensions
{
    public static void DumpExceptionFatal(this Logger logger, string message, Exception exception, bool includeStackTrace = true)
    {
        // The empty catch also absorbs a null exception: the generic path throws on
        // exception.Message after the caller's message has already been logged.
        try
        {
            DumpException(logger, LogLevel.Fatal, message, exception, includeStackTrace);
        }
        catch
        {

        }
    }

    public static void DumpExceptionError(this Logger logger, string message, Exception exception, bool includeStackTrace = true)
    {
        try
        {
            DumpException(logger, LogLevel.Error, message, exception, includeStackTrace);
        }
        catch
        {

        }
    }

    public static void DumpExceptionWarn(this Logger logger, string message, Exception exception, bool includeStackTrace = true)
    {
        try
        {
            DumpException(logger, LogLevel.Warn, message, exception, includeStackTrace);
        }
        catch
        {

        }
    }

    public static void DumpExceptionInfo(this Logger logger, string message, Exception exception, bool includeStackTrace = true)
    {
        try
        {
            DumpException(logger, LogLevel.Info, message, exception, includeStackTrace);
        }
        catch
        {

        }
    }

    public static void DumpExceptionTrace(this Logger logger, string message, Exception exception, bool includeStackTrace = true)
    {
        try
        {
            DumpException(logger, LogLevel.Trace, message, exception, includeStackTrace);
        }
        catch
        {

        }
    }

    private static void DumpException(Logger logger, LogLevel logLevel, string message, Exception exception, bool includeStackTrace)
    {
        logger.Log(logLevel, message);
        if (exception is AggregateException)
        {
            var ex = (AggregateException)exception;
            // Flatten unwraps nested AggregateExceptions, so the loop below sees only their
            // non-aggregate inner exceptions.
            var flattenedEx = ex.Flatten();
            DumpAggregateException(logger, logLevel, flattenedEx, includeStackTrace);
        }
        else if (exception is SocketException)
        {
            DumpSocketException(logger, logLevel, exception as SocketException, includeStackTrace);
        }
        else
        {
            DumpGenericException(logger, logLevel, exception, includeStackTrace);
        }
    }

    private static void DumpGenericException(Logger logger, LogLevel logLevel, Exception exception, bool includeStackTrace)
    {
        logger.Log(logLevel, exception.Message);
        if (includeStackTrace) logger.Log(logLevel, exception.StackTrace);
    }

    private static void DumpAggregateException(Logger logger, LogLevel logLevel, AggregateException exception, bool includeStackTrace)
    {
        // The aggregate's own message and stack trace are not logged, only the count and each
        // inner exception.
        logger.Log(logLevel, "Aggregated Exceptions: " + exception.InnerExceptions.Count);
        foreach (var ex in exception.InnerExceptions)
        {
            logger.Log(logLevel, "\t" + ex.Message);
            if (includeStackTrace) logger.Log(logLevel, "\t" + ex.StackTrace);
            // An empty line separates consecutive inner exceptions in the log.
            logger.Log(logLevel, "");
        }
    }

    private static void DumpSocketException(Logger logger, LogLevel logLevel, SocketException exception, bool includeStackTrace)
    {
        logger.Log(logLevel, exception.Message);
        // Concatenation writes the SocketError enum by name.
        logger.Log(logLevel, "Socket error code: " + exception.SocketErrorCode);
        if (includeStackTrace) logger.Log(logLevel, exception.StackTrace);
    }
}
