using System;
using System.IO;

namespace SYSALIN.ApprovalCenterMiddleWare.Common
{
  public class LogFile
    {

        //one writer at a time: the log file cannot be opened twice for writing
        private static readonly object logLock = new object();

        /// <summary>
        /// Appends to the file, creating it if missing. Each entry is followed by two blank lines,
        /// because WriteLine(Environment.NewLine) emits two line breaks.
        /// </summary>
        public static void LogTextFile(string strtext)
        {
            // The lock only serialises writers within this process.
            lock (logLock)
            {
                using (StreamWriter errorLogFile = new StreamWriter(@"C:\inetpub\wwwroot\CGMobile\ACMWebAPIPtest\Logs.txt", true))
                {


                    errorLogFile.WriteLine(strtext);
                    errorLogFile.WriteLine(Environment.NewLine);
                }
            }
        }
    }
}
