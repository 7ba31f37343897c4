using System;
using System.IO.Ports;
using System.Threading;

namespace DRAVALIN.Connect
{
    /// <summary>
    /// An RS-232 port. While it is open, a thread of its own reads the device's replies, since
    /// SerialPort.DataReceived is not raised on every platform. Each reply line goes to
    /// OnResponse; when no reply comes within ReadTimeOut after a Send, OnTimeOut is called once.
    /// </summary>
    public class UTRS232 : IDisposable
    {
        public delegate void DelegateOnNotify(string aMessage);

        // The reading thread waits for data this long at a time, so it sees Close and the time-out.
        private const int READ_SLICE = 50;
        private SerialPort m_SerialPort = new SerialPort();
        private int m_ReadTimeOut = 1000;
        private Thread m_ReadThread;
        private volatile bool m_bReading;
        private volatile bool m_bWaiting;
        private int m_SendTick;
        private string m_Received = "";
        private DelegateOnNotify m_OnResponse;
        private DelegateOnNotify m_OnTimeOut;

        public string PortName
        {
            get { return m_SerialPort.PortName; }
            set { m_SerialPort.PortName = value; }
        }

        public int BaudRate
        {
            get { return m_SerialPort.BaudRate; }
            set { m_SerialPort.BaudRate = value; }
        }

        public Parity Parity
        {
            get { return m_SerialPort.Parity; }
            set { m_SerialPort.Parity = value; }
        }

        public int DataBits
        {
            get { return m_SerialPort.DataBits; }
            set { m_SerialPort.DataBits = value; }
        }

        public StopBits StopBits
        {
            get { return m_SerialPort.StopBits; }
            set { m_SerialPort.StopBits = value; }
        }

        /// <summary>
        /// How long a reply may take after a Send, in milliseconds.
        /// </summary>
        public int ReadTimeOut
        {
            get { return m_ReadTimeOut; }
            set { m_ReadTimeOut = value; }
        }

        public bool DtrEnable
        {
            set { m_SerialPort.DtrEnable = value; }
        }

        public bool RtsEnable
        {
            set { m_SerialPort.RtsEnable = value; }
        }

        public bool IsOpen
        {
            get { return m_SerialPort.IsOpen; }
        }

        public DelegateOnNotify OnResponse
        {
            set { m_OnResponse = value; }
        }

        public DelegateOnNotify OnTimeOut
        {
            set { m_OnTimeOut = value; }
        }

        public void Open()
        {
            m_SerialPort.ReadTimeout = READ_SLICE;
            m_SerialPort.Open();
            m_Received = "";
            m_bWaiting = false;
            m_bReading = true;
            m_ReadThread = new Thread(ReadLoop);
            m_ReadThread.IsBackground = true;
            m_ReadThread.Start();
        }

        public void Close()
        {
            m_bReading = false;
            if (null != m_ReadThread)
            {
                m_ReadThread.Join();
                m_ReadThread = null;
            }
            m_SerialPort.Close();
        }

        /// <summary>
        /// Drops what is buffered both ways, a part of a reply line included.
        /// </summary>
        public void Clear()
        {
            if (m_SerialPort.IsOpen)
            {
                m_SerialPort.DiscardInBuffer();
                m_SerialPort.DiscardOutBuffer();
            }
            m_Received = "";
        }

        /// <summary>
        /// Writes the text as it is and starts waiting for its reply.
        /// </summary>
        public void Send(string aText)
        {
            m_SendTick = Environment.TickCount;
            m_bWaiting = true;
            m_SerialPort.Write(aText);
        }

        public void Dispose()
        {
            Close();
            m_SerialPort.Dispose();
        }

        private void ReadLoop()
        {
            byte[] pBuffer = new byte[256];
            while (m_bReading)
            {
                try
                {
                    int iCount = m_SerialPort.Read(pBuffer, 0, pBuffer.Length);
                    m_Received += m_SerialPort.Encoding.GetString(pBuffer, 0, iCount);
                }
                catch (TimeoutException)
                {
                }
                int iEnd = m_Received.IndexOf(m_SerialPort.NewLine);
                while (0 <= iEnd)
                {
                    string sLine = m_Received.Substring(0, iEnd);
                    m_Received = m_Received.Substring(iEnd + m_SerialPort.NewLine.Length);
                    m_bWaiting = false;
                    if (null != m_OnResponse) m_OnResponse(sLine);
                    iEnd = m_Received.IndexOf(m_SerialPort.NewLine);
                }
                if (m_bWaiting && Environment.TickCount - m_SendTick >= m_ReadTimeOut)
                {
                    m_bWaiting = false;
                    if (null != m_OnTimeOut) m_OnTimeOut(string.Format("No reply on {0} within {1} ms", PortName, m_ReadTimeOut));
                }
            }
        }
    }
}
