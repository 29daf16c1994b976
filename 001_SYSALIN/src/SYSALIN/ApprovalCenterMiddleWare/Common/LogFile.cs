using System;
using System.IO;

namespace SYSALIN.ApprovalCenterMiddleWare.Common
{
  public class LogFile
    {

        public static void LogTextFile(string strtext)
        {
            using (StreamWriter errorLogFile = new StreamWriter(@"C:\inetpub\wwwroot\CGMobile\ACMWebAPIPtest\Logs.txt", true))
            {


                errorLogFile.WriteLine(strtext);
                errorLogFile.WriteLine(Environment.NewLine);
            }
        }
    }
}
