/*
 * Carries the file name and exception of a failed write to event handlers. Retry starts false
 * since the constructor never sets it. A handler can change Retry and FileName, while the
 * exception stays as given at construction.
 */
using System;

namespace com.zalrenex.binary.export.exporter
{

    public class WriteErrorEventArgs : EventArgs
    {
        private bool m_Retry;
        private string m_FileName;
        private Exception m_Exception;

        public WriteErrorEventArgs(string filename, Exception ex)
        {
            m_FileName = filename;
            m_Exception = ex;
        }

        public bool Retry
        {
            get
            {
                return m_Retry;
            }
            set
            {
                m_Retry = value;
            }
        }

        public string FileName
        {
            get
            {
                return m_FileName;
            }
            set
            {
                m_FileName = value;
            }
        }

        public Exception Exception
        {
            get
            {
                return m_Exception;
            }
        }
    }
}
