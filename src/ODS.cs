using System.Diagnostics;

namespace WifiSync
{
    /// <summary>
    /// Stands for Win32's OutputDebugString, which this machine lacks: the text goes to Trace.
    /// </summary>
    public class ODS
    {
        public static void OutputDebugString(string str)
        {
            Trace.WriteLine(str);
        }
    }
}
