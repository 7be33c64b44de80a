/*
 * Declares a COM-visible message-handler contract whose Process call returns one of three result
 * codes.
 */
namespace Caltavio.Service
{
    using System.Runtime.InteropServices;

    public enum ProcessMessageReturn
    {
        /// <summary>
        /// Explicit values keep each result's integer fixed.
        /// </summary>
        ReturnGood = 0,
        ReturnBad = 1,
        ReturnAbort = 2
    }

    [ComVisible(true)]
    public interface IProcessMessage
    {
        ProcessMessageReturn Process(string messageLabel, string messageBody, int messageAppSpecific);

        void Release();
    }
}
