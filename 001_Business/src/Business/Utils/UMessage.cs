/*
 * Wraps any payload in the JSON envelope {"msg":{"type":...,"body":...}}, where type is the
 * integer value of UMessageType. The overloads fix the type to Fault or Success. SendErrors sends
 * the current thread's UError messages as a list of { Msg } objects.
 */
using Newtonsoft.Json;
using System;

namespace Business.Utils
{
    public static class UMessage
    {
        public static String SendMessage(object responseObject, UMessageType type)
        {
            return JsonConvert.SerializeObject(new
            {
                msg = new
                {
                    type = Convert.ToInt32(type),
                    body = responseObject
                }
            });
        }

        public static String SendMessage(object responseObject)
        {
            return SendMessage(responseObject, UMessageType.Fault);
        }

        public static String SendSuccess(object responseObject)
        {
            return SendMessage(responseObject, UMessageType.Success);
        }

        public static String SendSuccess()
        {
            return SendMessage("Operação realizada com sucesso", UMessageType.Success);
        }

        public static String SendErrors()
        {
            // ListErrors is lazy, so the messages are read at the moment this call serializes
            // them.
            return SendMessage(UError.ListErrors(), UMessageType.Fault);
        }
    }
}
