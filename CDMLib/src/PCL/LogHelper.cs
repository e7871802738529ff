namespace CDMLib.PCL
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>
    ///     Convenience wrapper class for the Logger class. Object instantiated once
    ///     per class that needs to log.
    /// </summary>
    [DebuggerStepThrough]
    internal sealed class LogHelper
    {
        #region Constants and Fields

        /// <summary>
        ///     Supports automatically logging entry/exit from a scope. Used in conjunction
        ///     with the using pattern:
        ///     using(Log.LogScope(...)) { ... }
        /// </summary>
        private sealed class AutoScopeImpl : IDisposable
        {
            #region Constants and Fields

            /// <summary>
            ///     (For formatting) Length of a line of '-' characters
            /// </summary>
            private const int LineLength = 80;
            /// <summary>
            ///     Severity level with which to log the entry/exit from a scope
            /// </summary>
            private readonly SeverityLevel severity;

            /// <summary>
            ///     Scope name being logged
            /// </summary>
            private readonly string scopeName;

            /// <summary>
            ///     Timestamp when this scope was entered
            /// </summary>
            private readonly DateTime timestamp;

            #endregion

            #region Constructors and Destructors

            /// <summary>
            ///     Initializes a new instance of the <see cref="AutoScopeImpl" /> class.
            /// </summary>
            /// <param name="severity">The severity</param>
            /// <param name="scopeName">The scope name</param>
            internal AutoScopeImpl(SeverityLevel severity, string scopeName)
            {
                this.severity = severity;
                this.scopeName = scopeName;

                // format something like:
                // ------------------------------------ Begin CDM Service Started ------------------------------------
                string text = " Begin " + this.scopeName + " ";
                // Pads both sides to center the text in roughly 80 columns; e.g. a 20-char text
                // gives 30 dashes each side. At least one dash is used for long names.
                var sep = new string('-', Math.Max(1, (LineLength - text.Length)/2));

                // Taken after the begin line is built but before it is written, so elapsed time
                // includes the write of that line.
                this.timestamp = DateTime.Now;

                Logger.Write(severity, sep + text + sep);
            }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            ///     Called when log leaves the memory scope
            /// </summary>
            public void Dispose()
            {
                // Local wall-clock time is used, so a clock change during the scope skews the
                // reported duration.
                TimeSpan elapsed = DateTime.Now - timestamp;

                // format something like:
                // -------------------------- End 'My Test Scope' 00:00:00 (0 msec) --------------------------
                string text = string.Format(" End {0}, elapsed: {1:hh\\:mm\\:ss\\.ffff} ({2:#,0} msec) ",
                    scopeName, elapsed, elapsed.TotalMilliseconds);
                var sep = new string('-', Math.Max(1, (LineLength - text.Length)/2));
                Logger.Write(severity, sep + text + sep);
            }

            #endregion
        }

        /// <summary>
        ///     Supports automatically logging entry/exit from a method. Used in conjunction
        ///     with the using pattern:
        ///     using(Log.LogMethod(...)) { ... }
        /// </summary>
        private sealed class AutoMethodImpl : IDisposable
        {
            #region Constants and Fields

            /// <summary>
            ///     Severity level with which to log the entry/exit from a method
            /// </summary>
            private readonly SeverityLevel severity;

            /// <summary>
            ///     Method name being logged
            /// </summary>
            private readonly string methodName;

            /// <summary>
            ///     Timestamp when this method was entered
            /// </summary>
            private readonly DateTime timestamp;

            #endregion

            #region Constructors and Destructors

            /// <summary>
            ///     Initializes a new instance of the <see cref="AutoMethodImpl" /> class.
            /// </summary>
            /// <param name="severity">The severity</param>
            /// <param name="methodName">Name of the method.</param>
            /// <param name="parameters">Method parameters, if any</param>
            internal AutoMethodImpl(SeverityLevel severity, string methodName, string parameters = null)
            {
                this.severity = severity;
                this.methodName = methodName;
                this.timestamp = DateTime.Now;

                // The method name goes in as className with no source path, so no location prefix
                // is added to the line.
                Logger.Write(this.severity,
                    string.Format(string.IsNullOrWhiteSpace(parameters) ? "{0}()" : "{0}({1})", this.methodName, parameters), null,
                    this.methodName);
                // Paired with the closing "}" written in Dispose, so nested method logs read as
                // indented blocks.
                Logger.Write(this.severity, "{");
            }

            #endregion

            #region Public Methods and Operators

            /// <summary>
            ///     Called when log leaves the memory scope
            /// </summary>
            public void Dispose()
            {
                TimeSpan elapsed = DateTime.Now - timestamp;

                // "}}" is the escaped brace in the format string, producing a single "}" that
                // closes the "{" from the constructor.
                Logger.Write(severity,
                    string.Format("}} // {0} - {1:#,0} msec ({2:hh\\:mm\\:ss\\.ffff})", methodName, elapsed.TotalMilliseconds,
                        elapsed), null, methodName);
            }

            #endregion
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets name of the class that uses this Log object (including namespace of the class)
        /// </summary>
        private string FullClassName { get; }

        /// <summary>
        ///     Gets short class name (without namespace)
        /// </summary>
        private string ShortClassName { get; }

        #endregion

        #region Constructors and Destructors

        /// <summary>Constructor</summary>
        /// <param name="fullClassName">Full name of the class (e.g GetType().FullName)</param>
        public LogHelper(string fullClassName)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(fullClassName, "fullClassName");
            // ReSharper restore ExplicitCallerInfoArgument

            FullClassName = fullClassName;
            // Derived once here so method-entry lines don't recompute it per call.
            ShortClassName = ToShortClassName(fullClassName);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        ///     Writes a formatted error message to the Log
        /// </summary>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Error(string format, params object[] args)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            // An empty args array logs format verbatim, so braces in plain messages are never
            // parsed as placeholders.
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Error, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted error message to the Log
        /// </summary>
        /// <param name="ex">Exception to log</param>
        public void Error(Exception ex)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(ex, "ex");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Error, ex.ToString(), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted error message to the Log including the (managed)
        ///     filepath to the source file location
        /// </summary>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void ErrorFileAndLine(string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            // CallerFilePath fills this in, so it is null only when a caller passes null
            // explicitly.
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Error, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Writes a formatted error message to the Log
        /// </summary>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Warn(string format, params object[] args)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            // An empty args array logs format verbatim, so braces in plain messages are never
            // parsed as placeholders.
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Warning, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted error message to the Log
        ///     ONLY if the specified condition (2nd param) is true. Else
        ///     silently skips logging the message.
        /// </summary>
        /// <param name="condition">
        ///     Message will be logged only if this condition is "true".
        ///     Else this call becomes silently a NO-OP.
        /// </param>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Warn(bool condition, string format, params object[] args)
        {
            // Returns before the argument checks, so a false condition accepts null format or args
            // without throwing.
            if (!condition)
            {
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Warning, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted error message to the Log
        /// </summary>
        /// <param name="ex">Exception to log</param>
        public void Warn(Exception ex)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(ex, "ex");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Warning, ex.ToString(), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted error message to the Log including the (managed)
        ///     filepath to the source file location
        /// </summary>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void WarnFileAndLine(string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            // CallerFilePath fills this in, so it is null only when a caller passes null
            // explicitly.
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Warning, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Writes a formatted error message to the Log if the specified
        ///     condition is true -- the message will be silently dropped if the
        ///     condition evaluates to false
        /// </summary>
        /// <param name="condition">
        ///     When false, no message is logged.
        ///     When true -- message is logged.
        /// </param>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void WarnFileAndLine(bool condition, string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // Returns before the argument checks, so a false condition accepts a null message
            // without throwing.
            if (!condition)
            {
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Warning, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Writes a formatted trace message to the Log
        /// </summary>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Trace(string format, params object[] args)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            // An empty args array logs format verbatim, so braces in plain messages are never
            // parsed as placeholders.
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Trace, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted trace message to the Log
        ///     ONLY if the specified condition (2nd param) is true. Else
        ///     silently skips logging the message.
        /// </summary>
        /// <param name="condition">
        ///     Message will be logged only if this condition is "true".
        ///     Else this call becomes silently a NO-OP.
        /// </param>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Trace(bool condition, string format, params object[] args)
        {
            // Returns before the argument checks, so a false condition accepts null format or args
            // without throwing.
            if (!condition)
            {
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Trace, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted trace message to the Log
        /// </summary>
        /// <param name="ex">Exception to log</param>
        public void Trace(Exception ex)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(ex, "ex");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Trace, ex.ToString(), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted trace message to the Log including the (managed)
        ///     filepath to the source file location
        /// </summary>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void TraceFileAndLine(string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            // CallerFilePath fills this in, so it is null only when a caller passes null
            // explicitly.
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Trace, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Writes a formatted trace message to the Log if the specified
        ///     condition is true -- the message will be silently dropped if the
        ///     condition evaluates to false
        /// </summary>
        /// <param name="condition">
        ///     When false, no message is logged.
        ///     When true -- message is logged.
        /// </param>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void TraceFileAndLine(bool condition, string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // Returns before the argument checks, so a false condition accepts a null message
            // without throwing.
            if (!condition)
            {
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Trace, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Automatically inserts tracing at beginning and end of method call, including indication of
        ///     start/end method locations and elapsed time.
        /// </summary>
        /// <param name="parameters">Method parameters, if any</param>
        /// <param name="memberName">Do NOT specify -- provided automatically by C#; Method name</param>
        /// <returns>Call the .Dispose method to complete the
        ///     measurement of time elapsed in the method. Usually used with the
        ///     using pattern: using(Log.TraceMethod(...)) {...}</returns>
        public IDisposable TraceMethod(string parameters = null, [CallerMemberName] string memberName = "")
        {
            // AutoMethodImpl derives from IDispsable
            return new AutoMethodImpl(SeverityLevel.Trace, ToClassAndMethodName(memberName), parameters);
        }

        /// <summary>
        ///     Writes a formatted debug message to the Log
        /// </summary>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Debug(string format, params object[] args)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            // An empty args array logs format verbatim, so braces in plain messages are never
            // parsed as placeholders.
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Debug, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted debug message to the Log
        ///     ONLY if the specified condition (2nd param) is true. Else
        ///     silently skips logging the message.
        /// </summary>
        /// <param name="condition">
        ///     Message will be logged only if this condition is "true".
        ///     Else this call becomes silently a NO-OP.
        /// </param>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Debug(bool condition, string format, params object[] args)
        {
            // if no debugging is needed in a certain block, avoid expensive checks followed by negative result
            if (!condition)
            {
                // Returns before the argument checks, so a false condition accepts null format or
                // args without throwing.
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Debug, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted debug message to the Log
        /// </summary>
        /// <param name="ex">Exception to log</param>
        public void Debug(Exception ex)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(ex, "ex");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Debug, ex.ToString(), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted debug message to the Log including the (managed)
        ///     filepath to the source file location
        /// </summary>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void DebugFileAndLine(string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            // CallerFilePath fills this in, so it is null only when a caller passes null
            // explicitly.
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Debug, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Writes a formatted DEBUG message to the Log if the specified
        ///     condition is true -- the message will be silently dropped if the
        ///     condition evaluates to false
        /// </summary>
        /// <param name="condition">
        ///     When false, no message is logged.
        ///     When true -- message is logged.
        /// </param>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void DebugFileAndLine(bool condition, string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // Returns before the argument checks, so a false condition accepts a null message
            // without throwing.
            if (!condition)
            {
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Debug, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Automatically inserts tracing at beginning and end of method call, including indication of
        ///     start/end method locations and elapsed time.
        /// </summary>
        /// <param name="parameters">Method parameters, if any</param>
        /// <param name="memberName">Do NOT specify -- provided automatically by C#; Method name</param>
        /// <returns>Call the .Dispose method to complete the
        ///     measurement of time elapsed in the method. Usually used with the
        ///     using pattern: using(Log.DebugMethod(...)) {...}</returns>
        public IDisposable DebugMethod(string parameters = null, [CallerMemberName] string memberName = "")
        {
            // AutoMethodImpl derives from IDispsable
            return new AutoMethodImpl(SeverityLevel.Debug, ToClassAndMethodName(memberName), parameters);
        }

        /// <summary>
        ///     Automatically logs entry and exit from a scope, indicating elapsed
        ///     time it took to execute the scope.
        /// </summary>
        /// <param name="scopeName">Name of the scope, used in log messages.</param>
        /// <returns>
        ///     Call the .Dispose method to complete the measurement of time elapsed in the
        ///     scope. Usually used with the using pattern: using(Log.DebugScope(...)) {...}
        /// </returns>
        public IDisposable DebugScope(string scopeName)
        {
            // AutoScopeImpl derives from IDispsable
            return new AutoScopeImpl(SeverityLevel.Debug, scopeName);
        }

        /// <summary>
        ///     Writes a formatted message to the Log
        /// </summary>
        /// <param name="severity">The message severity level.</param>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Log(SeverityLevel severity, string format, params object[] args)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            // An empty args array logs format verbatim, so braces in plain messages are never
            // parsed as placeholders.
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(severity, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted message to the Log
        ///     ONLY if the specified condition (2nd param) is true. Else
        ///     silently skips logging the message.
        /// </summary>
        /// <param name="condition">
        ///     Message will be logged only if this condition is "true".
        ///     Else this call becomes silently a NO-OP.
        /// </param>
        /// <param name="severity">The message severity level.</param>
        /// <param name="format">
        ///     The format. It can be a simple text message that doesn't need
        ///     formatting or it can any valid format string
        /// </param>
        /// <param name="args">The numbers of format arguments. pass in 0 length for no formatting.</param>
        public void Log(bool condition, SeverityLevel severity, string format, params object[] args)
        {
            // if no debugging is needed in a certain block, avoid expensive checks followed by negative result
            if (!condition)
            {
                // Returns before the argument checks, so a false condition accepts null format or
                // args without throwing.
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(format, "format");
            ThrowIf.ParamNull(args, "args");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(severity, (args.Length == 0) ? format : string.Format(format, args), FullClassName);
        }

        /// <summary>
        ///     Writes an exception log.
        /// </summary>
        /// <param name="severity">The message severity level.</param>
        /// <param name="ex">The exception.</param>
        public void Log(SeverityLevel severity, Exception ex)
        {
            // Unlike the other exception overloads there is no null check, so a null ex throws
            // NullReferenceException here.
            Logger.Write(severity, ex.ToString(), FullClassName);
        }

        /// <summary>
        ///     Writes a formatted message to the Log including the (managed)
        ///     filepath to the source file location
        /// </summary>
        /// <param name="severity">The message severity level.</param>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void LogFileAndLine(SeverityLevel severity, string message, [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            // CallerFilePath fills this in, so it is null only when a caller passes null
            // explicitly.
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(severity, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Writes a formatted message to the Log if the specified
        ///     condition is true -- the message will be silently dropped if the
        ///     condition evaluates to false
        /// </summary>
        /// <param name="condition">
        ///     When false, no message is logged.
        ///     When true -- message is logged.
        /// </param>
        /// <param name="severity">The message severity level.</param>
        /// <param name="message">The (simple string) message.</param>
        /// <param name="srcFilePath">
        ///     Do NOT specify -- provided automatically by C#; Source file containing
        ///     the call site of this method
        /// </param>
        /// <param name="srcLineNo">
        ///     Do NOT specify -- provided automatically by C#; Source line number of the
        ///     call site of this method
        /// </param>
        public void LogFileAndLine(bool condition, SeverityLevel severity, string message,
            [CallerFilePath] string srcFilePath = "",
            [CallerLineNumber] int srcLineNo = 0)
        {
            // Returns before the argument checks, so a false condition accepts a null message
            // without throwing.
            if (!condition)
            {
                return;
            }

            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            ThrowIf.ParamNull(srcFilePath, "srcFilePath");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(severity, message, FullClassName, null, srcFilePath, srcLineNo);
        }

        /// <summary>
        ///     Writes the specified message to the Log as a data log message.
        /// </summary>
        /// <param name="message">The message string</param>
        public void Data(string message)
        {
            // ReSharper disable ExplicitCallerInfoArgument
            ThrowIf.ParamNull(message, "message");
            // ReSharper restore ExplicitCallerInfoArgument

            Logger.Write(SeverityLevel.Data, message);
        }

        /// <summary>
        ///     Automatically inserts tracing at beginning and end of method call, including indication of
        ///     start/end method locations and elapsed time.
        /// </summary>
        /// <param name="severity">The message severity level.</param>
        /// <param name="parameters">Method parameters, if any</param>
        /// <param name="memberName">Do NOT specify -- provided automatically by C#; Method name</param>
        /// <returns>Call the .Dispose method to complete the
        ///     measurement of time elapsed in the method. Usually used with the
        ///     using pattern: using(Log.LogMethod(...)) {...}</returns>
        public IDisposable LogMethod(SeverityLevel severity, string parameters = null,
            [CallerMemberName] string memberName = "")
        {
            // AutoMethodImpl derives from IDispsable
            return new AutoMethodImpl(severity, ToClassAndMethodName(memberName), parameters);
        }

        /// <summary>
        ///     Automatically logs entry and exit from a scope, indicating elapsed
        ///     time it took to execute the scope.
        /// </summary>
        /// <param name="severity">The message severity level.</param>
        /// <param name="scopeName">Name of the scope, used in log messages.</param>
        /// <returns>
        ///     Call the .Dispose method to complete the measurement of time elapsed in the
        ///     scope. Usually used with the using pattern: using(Log.LogScope(...)) {...}
        /// </returns>
        public IDisposable LogScope(SeverityLevel severity, string scopeName)
        {
            // AutoScopeImpl derives from IDispsable
            return new AutoScopeImpl(severity, scopeName);
        }

        #endregion

        #region Methods

        private string ToClassAndMethodName(string methodName)
        {
            methodName = methodName ?? String.Empty;

            // Constructor names arrive as ".ctor", which already starts with a period, so no
            // separator is added: "Foo.ctor".
            if (methodName == ".ctor")
            {
                return ShortClassName + methodName;
            }

            // If fulll method passed in, strip off just method name (we've already got class name in ShortClassName)
            int period = methodName.LastIndexOf('.');
            // A period at index 0 or at the end is left alone, so the substring always yields a
            // non-empty name.
            if (period > 0 && period < methodName.Length - 1)
            {
                methodName = methodName.Substring(period + 1);
            }

            return ShortClassName + "." + methodName;
        }

        /// <summary>
        ///     Converts a full class name (including namespace) to a short class name by
        ///     only returning the short class name.
        ///     E.g. turns Abc.Def.ClassName into ClassName
        /// </summary>
        /// <param name="className">Full name of the class (including namespace)</param>
        /// <returns>Short class name (no namespace)</returns>
        private static string ToShortClassName(string className)
        {
            className = className ?? String.Empty;

            // Nested type names joined with '+' are not split, only the part after the last period
            // is kept.
            int period = className.LastIndexOf('.');
            if (period > 0 && period < className.Length - 1)
            {
                className = className.Substring(period + 1);
            }
            return className;
        }

        #endregion
    }
}
