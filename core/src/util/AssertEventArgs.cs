/*
 * Carries the details of a failed assertion to event handlers. These are the source file, member,
 * line, condition text and stack trace, plus the id of the thread that created the arguments.
 */
using System;
using System.Diagnostics;

namespace core.util
{
    public class AssertEventArgs : EventArgs
    {
        private string m_filePath;
        private string m_memberName;
        private int m_lineNumber;
        private string m_conditionExpression;
        private uint m_threadID;
        private StackTrace m_stackTrace;

        public AssertEventArgs(string filePath, string memberName, int lineNumber, string conditionExpression, StackTrace stackTrace)
        {
            this.filePath = filePath;
            this.memberName = memberName;
            this.lineNumber = lineNumber;
            this.conditionExpression = conditionExpression;
            // The thread id is read here, not passed in, so it names the thread that constructs
            // the arguments even if handlers later read it on another thread.
            this.threadID = Win32API.GetCurrentThreadId();
            this.stackTrace = stackTrace;
        }

        /// <summary>
        /// Setters are private, so every value stays fixed once the constructor has assigned it.
        /// </summary>
        public string filePath { get { return this.m_filePath; } private set { m_filePath = value; } }
        public string memberName { get { return m_memberName; } private set { m_memberName = value; } }
        public int lineNumber { get { return this.m_lineNumber; } private set { m_lineNumber = value; } }
        public string conditionExpression { get { return this.m_conditionExpression; } private set { m_conditionExpression = value; } }
        public uint threadID { get { return this.m_threadID; } private set { m_threadID = value; } }
        public StackTrace stackTrace { get { return this.m_stackTrace; } private set { m_stackTrace = value; } }

    }
}
