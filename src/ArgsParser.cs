/*
 * Turns command-line arguments into a YMInput. ParseToDictionary first pairs each slash-prefixed
 * key with the argument after it, and Parse then copies the recognised keys into YMInput fields.
 * Either step can reject the input by returning null, so callers must check for null before using
 * the result.
 */
using System.Collections.Generic;

namespace WifiSync
{
    /// <summary>
	/// Argument parser
	/// </summary>
	public class ArgsParser
	{
		/// <summary>
		/// Keys not handled below are ignored. Returns null if the arguments cannot be paired, or
		/// if /x or /y is not an integer such as "/x abc"; any partly filled YMInput is then
		/// dropped.
		/// </summary>
		public YMInput Parse(string[] args)
		{
			YMInput ym = new YMInput();

			IDictionary<string, string> dic = this.ParseToDictionary(args);
			if (dic == null) return null;

            if (dic.ContainsKey("/d"))
			{
				ym.DatabasePath = dic["/d"];
			}
			if (dic.ContainsKey("/x"))
			{
				int x;
				if (!int.TryParse(dic["/x"], out x)) return null;
                ym.X = x;
			}

			if (dic.ContainsKey("/y"))
			{
				int y;
                if (!int.TryParse(dic["/y"], out y)) return null;
                ym.Y = y;
			}

			if (dic.ContainsKey("/c"))
			{
				ym.SettingDir = dic["/c"];
			}

            if (dic.ContainsKey("/csv"))
            {
                ym.CSV = dic["/csv"];
            }
            if (dic.ContainsKey("/f"))
            {
                ym.Function = dic["/f"];
            }
            if (dic.ContainsKey("/p"))
            {
                // The value is appended to whatever Password already holds in the new YMInput,
                // rather than assigned.
                ym.Password += dic["/p"];
            }
            // Flag keys count as set by presence alone, so any value given after one, as in "/usb
            // no", is ignored.
            if (dic.ContainsKey("/usb"))
            {
                ym.USB = true;
            }
            if (dic.ContainsKey("/gmail"))
            {
                ym.Gmail = true;
            }
            if (dic.ContainsKey("/ca"))
            {
                ym.ChangeAccount = true;
            }

			return ym;
		}

        /// <summary>
        /// Holds a pending key until its value arrives. For example, /d a.db /usb /x 5 gives
        /// /d=a.db, /usb="" and /x=5. A repeated key keeps its last value.
        /// </summary>
        public IDictionary<string, string> ParseToDictionary(string[] args)
        {
            foreach (var arg in args)
            {
                ODS.OutputDebugString(arg);
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            string key = null;
            foreach (var arg in args)
            {
                if (key == null)
                {
                    key = arg;
                    // A bare value with no key before it, an empty one included, makes the whole
                    // parse fail.
                    if(key.Length == 0 || key[0] != '/') return null;
                    continue;
                }

                // An argument starting with '/' can never be a value: it closes the pending key as
                // an empty flag and becomes the new key. An empty argument is still accepted as a
                // value.
                if (arg.Length > 0 && arg[0] == '/')
                {
                    dic[key] = "";
                    key = arg;
                }
                else
                {
                    dic[key] = arg;
                    key = null;
                }
            }

            // A key left pending at the end, such as a final /gmail, is stored as a flag with an
            // empty value.
            if (key != null)
            {
                dic[key] = "";
            }

            return dic;
        }
	}
}
