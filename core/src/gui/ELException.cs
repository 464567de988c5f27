/*
 * Exception whose message is formatted from a format string and arguments, keeping both so callers
 * can inspect them.
 */
using System;

namespace core.gui
{
    [Serializable]
    public class ELException: Exception
    {
        public string messageFormat{ get; private set; }

        public object[] messageArguments{ get; private set; }

        public ELException(string messageFmt, params object[] args): base(String.Format(messageFmt, args))
        {
            messageFormat = messageFmt;
            messageArguments = args;
        }
    }
}
