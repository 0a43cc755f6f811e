using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Provide all helpers required to simplify the debugging in Visual Studio
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public static class DebugHelper
    {
        /// <summary>
        /// Only debug mode
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="message">The message to log in the console or output window.</param>
        [Conditional("DEBUG")]
        [DebuggerHidden]
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public static void Assert(bool condition, string message)
        {
        }

        /// <summary>
        /// Only debug mode
        /// Will make an assert logging (console) of the failure.
        /// </summary>
        /// <param name="condition">The condition.</param>
        /// <param name="message">The message to log in the console or output window.</param>
        /// <param name="debugMessage">The message is only displayed in debug mode.</param>
        [Conditional("DEBUG")]
        [DebuggerHidden]
        public static void Assert(bool condition, string message, string debugMessage)
        {
            // Prints a framed block only on failure; the debug message line is skipped when null
            // or empty.
            if (condition == false)
            {
                Console.WriteLine("*********** ASSERT FAILED ***********");
                Console.WriteLine(message);
                if (!string.IsNullOrEmpty(debugMessage))
                {
                    Console.WriteLine(debugMessage);
                }
                Console.WriteLine("*************************************");
            }
        }

        /// <summary>
        /// Only debug mode
        /// Will write a line on the console.
        /// </summary>
        /// <param name="message">The message to log in the console or output window.</param>
        [Conditional("DEBUG")]
        [DebuggerHidden]
        public static void WriteLine(string message, params string[] format)
        {
            // The timestamp uses a 12-hour clock with AM/PM, for example "03/04/2020 01:05:09.123
            // PM - ".
            var messageWithTime = DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt") + " - ";
            // Only when format values are given is the message treated as a format string, so
            // braces in a plain message print as they are.
            if (format.Any())
            {
                // Throws FormatException when the message refers to more placeholders than values
                // supplied.
                messageWithTime += string.Format(message, format);
            }
            else
            {
                messageWithTime += message;
            }

            Console.WriteLine(messageWithTime);
        }

        /// <summary>
        /// Only debug mode
        /// </summary>
        /// <param name="ex">The exception.</param>
        [Conditional("DEBUG")]
        [DebuggerHidden]
        public static void WriteLine(Exception ex)
        {
        }
    }
}
