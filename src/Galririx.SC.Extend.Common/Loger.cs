/*
 * Writes levelled text log entries to hourly files under the install path's Log folder. Every
 * public entry point first checks GlobalPara.EnableLog, and all but System then compare
 * GlobalPara.LogLevel with the level's ELogLevel value. Both settings come from GlobalPara.Init,
 * and until Init runs EnableLog is false, so nothing is written. Exceptions raised while writing
 * the file are caught and dropped.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Galririx.SC.Extend.Common
{
    public class Loger
    {
        /// <summary>
        /// StackTrace(1, true) skips this method's own frame, so frame 0 is the caller and the
        /// result is the line it called from; without debug symbols the number is 0.
        /// </summary>
        public static int GetLineNum()
        {
            StackTrace ss = new StackTrace(1, true);
            return ss.GetFrame(0).GetFileLineNumber();
        }

        public static void Error(string txt)
        {
            if (!GlobalPara.EnableLog) return;
            // An entry is written when the configured LogLevel is at least the enum value of the
            // message's level.
            if(GlobalPara.LogLevel >= (int)ELogLevel.Error)
            {
                Write(txt, "Error");
            }
          
        }
        public static void Warnning(string txt)
        {
            if (!GlobalPara.EnableLog) return;
            if (GlobalPara.LogLevel >= (int)ELogLevel.Warnning)
            {
                Write(txt, "Warnning");
            }
        }
        public static void Info(string txt)
        {
            if (!GlobalPara.EnableLog) return;
            if (GlobalPara.LogLevel >= (int)ELogLevel.Info)
            {
                Write(txt, "Info");
            }
        }
        public static void Debug(string txt)
        {
            if (!GlobalPara.EnableLog) return;
            if (GlobalPara.LogLevel >= (int)ELogLevel.Debug)
            {
                Write(txt, "Debug");
            }
        }
        public static void Test(string txt)
        {
            if (!GlobalPara.EnableLog) return;
            if (GlobalPara.LogLevel >= (int)ELogLevel.Test)
            {
                Write(txt, "Test");
            }
        }
        /// <summary>
        /// System entries skip the level check and depend only on EnableLog.
        /// </summary>
        public static void System(string txt)
        {
            if (!GlobalPara.EnableLog) return;
            Write(txt, "System");
        }
        private static void Write(string txt, string type)
        {
            if (!GlobalPara.EnableLog) return;
            string path = GlobalPara.Path + "\\Log\\";
            // The name holds the date and hour plus the type, so each type gets its own file and a
            // new one starts every hour; an Error entry at 14:xx goes to yyyyMMdd14-Error.txt.
            string filename = DateTime.Now.ToString("yyyyMMddHH") + "-" + type + ".txt";
            try
            {
                // Each entry is a millisecond timestamp, a blank line, then "type: text" and a
                // line break; WriteLine adds one more.
                txt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff") + ":\r\n\r\n" + type + ": " + txt + "\r\n";
                string fullpath = @path + filename;


                // The Log folder is checked only when the file is missing, because an existing
                // file implies the folder exists.
                if (!File.Exists(fullpath))
                {
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    FileStream fs = new FileStream(fullpath, FileMode.Create, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(txt);
                    sw.Close();
                    fs.Close();
                }
                else
                {
                    FileStream fs = new FileStream(fullpath, FileMode.Append, FileAccess.Write);
                    StreamWriter sw = new StreamWriter(fs);
                    sw.WriteLine(txt);
                    sw.Close();
                    fs.Close();
                }
            }
            catch (Exception)
            {

            }

        }
    }
}
