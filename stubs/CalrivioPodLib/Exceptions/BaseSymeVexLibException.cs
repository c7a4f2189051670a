// Stand-in for the maker's device library and the device: the base of the library's errors, carrying a
// message id and its parameters for the caller's language resources.
using System;

namespace CalrivioPodLib.Exceptions
{
    public class BaseSymeVexLibException : Exception
    {
        public BaseSymeVexLibException(string messageId, params string[] msgParas)
            : base(msgParas != null && msgParas.Length > 0 ? messageId + ": " + string.Join(", ", msgParas) : messageId)
        {
            MessageId = messageId;
            MsgParas = msgParas;
        }

        public string MessageId { get; private set; }

        public string[] MsgParas { get; private set; }
    }
}
