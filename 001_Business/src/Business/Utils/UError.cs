/*
 * Collects error messages per thread and returns them in several shapes. Callers add text with
 * AddMessage, test HasErrors, then read the list as strings, as anonymous { Msg } objects or as
 * JSON. This class never clears the list by itself, so ClearMessages or RemoveAllMessages must run
 * before the list is reused on the same thread.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Business.Utils
{
    public static class UError
    {
        /// <summary>
        /// ThreadStatic gives each thread its own list. The initializer runs only on the thread
        /// that first touches the class, so other threads start with null, which the getter below
        /// replaces with a new list.
        /// </summary>
        [ThreadStatic]
        private static List<String> messages = new List<String>();
        public static List<String> Messages
        {
            get
            {
                if (messages == null)
                    messages = new List<String>();
                return messages;
            }
        }
        public static void ClearMessages()
        {
            Messages.Clear();
        }
        public static void RemoveAllMessages()
        {
            Messages.Clear();
        }
        /// <summary>
        /// Returns a copy; later additions do not change it.
        /// </summary>
        public static List<String> GetMessages()
        {
            return Messages.ToList();
        }
        public static Boolean HasErrors()
        {
            return Messages.Any();
        }
        public static void AddMessage(string message)
        {
            Messages.Add(message);
        } 
        /// <summary>
        /// The projection is lazy: it reads the messages when enumerated or serialized, not when
        /// this method is called.
        /// </summary>
        public static object ListErrors()
        {
            return Messages.Select(x => new { Msg = x });
        }
        public static List<String> ListErrors(string template)
        {
            return Messages.Select(x => String.Format(template, x)).ToList();
        }
        public static String GetErrors(string separator = "", string template = "{0}")
        {
            return String.Join(separator, Messages.Select(x => String.Format(template, x)).ToArray());
        }
        /// <summary>
        /// Throws ArgumentOutOfRangeException when index is outside the list.
        /// </summary>
        public static object SingleError(int index)
        {
            return new { Msg = Messages[index] };
        }
        public static object SingleError(string msg)
        {
            return new { Msg = msg };
        }
        public static String ListJsonErrors()
        {
            return JsonConvert.SerializeObject(Messages.Select(x => new { Msg = x }));
        }
        /// <summary>
        /// Wraps the live list, not a copy, so later changes show up until it is serialized.
        /// </summary>
        public static object ListJsonObject()
        {
            return new { Msg = Messages };
        }
        public static object SingleJsonError(int index)
        {
            return JsonConvert.SerializeObject(new { Msg = Messages[index] });
        }
        public static String SingleJsonError(string msg)
        {
            return JsonConvert.SerializeObject(new { Msg = msg });
        }
    }
}
