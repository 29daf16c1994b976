/*
 * An exception that can carry a caller-supplied stack trace string in place of the runtime one;
 * when none is given, StackTrace reports the fixed text "Application".
 */
using System;

namespace Application
{
    public class CustomException : Exception 
    {
        private readonly string _stackTrace = string.Empty;

        public CustomException() { }
        public CustomException(string message) : base(message) { }
        
        public CustomException(string message, string stackTrace)
           : base(message)
        {
            _stackTrace = stackTrace;
        }
        public CustomException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Declared with new, so it runs only through a CustomException-typed reference; through
        /// Exception or object the inherited GetType runs instead.
        /// </summary>
        public new Type GetType() { return Type.GetType("Application.CustomException"); }
        public override string StackTrace
        {
            get
            {
                if (!String.IsNullOrEmpty(_stackTrace))
                {
                    return _stackTrace;
                }
                else
                {
                    return "Application";
                }

            }
        }
    }
}
