/*
 * Wraps a UTRS232 serial port as a device that sends text commands, each ending in "<EOF>", and
 * tracks when they finish from the replies. Port settings live in fields that LoadSetting fills
 * from the device element (XmlElement or XElement) and SaveSetting writes back. Initiate copies
 * those fields onto the port and wires HandleOnResponse and HandleOnTimeOut, and Connect then
 * opens the port. Each command method sends under a lock on the port object, clearing m_Done and
 * setting m_Command; HandleOnResponse reverses both when a reply contains "DONE" and stores the
 * number from a reply containing "spd". Callers poll IsDone, IsCommand and Speed to follow
 * progress.
 */
using DRAVALIN.Connect;
using DRAVALIN.CommonUtility;
using DRAVALIN.Diagnostics;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Xml;
using System.Xml.Linq;
using System.Threading;

namespace DRAVALIN.Device
{
    /// <summary>
    /// Commands are sent only while the port is open, so the order of use is: construct, Initiate,
    /// Connect, then commands; DisConnect or Dispose close the port.
    /// </summary>
    public class UTSkara : UTBaseDevice
    {
        /// <summary>
        /// When true, HandleOnTimeOut drops the next timeout without reporting it and clears this
        /// flag, so each setting swallows one timeout at most.
        /// </summary>
        private bool m_bSkipTimeOut = false;
        private string m_PortName;
        private int m_BaudRate;
        private int m_Parity;
        private int m_DataBits;
        private int m_StopBits;
        private int m_ReadTimeout;
        /// <summary>
        /// Last speed parsed by HandleOnResponse from a reply containing "spd"; 0 until such a
        /// reply arrives.
        /// </summary>
        private int m_Speed;
        /// <summary>
        /// Read from the PosRatio attribute, 1.0 when that attribute is absent, and 0.0 until a
        /// load reaches it; neither UpdateSpecificAttribute writes it back.
        /// </summary>
        private double m_Ration;
        /// <summary>
        /// Cleared by every command before it sends and set true by HandleOnResponse when a reply
        /// contains "DONE".
        /// </summary>
        private bool m_Done;
        /// <summary>
        /// True from the moment a command is sent until a "DONE" reply arrives; Initiate also
        /// resets it to false.
        /// </summary>
        private bool m_Command;
        private UTRS232 m_SerialPort;
        private DelegateOnReadData m_DelegateOnReadData;
        private DelegateOnReadData m_DelegateOnGetResult;
        private DelegateOnNotify m_OnResponse;
        private DelegateOnNotify m_OnShowMessage;
        private readonly string ELEMENT_SPECIFICATT_COMPORT = "COMPort";
        private readonly string ELEMENT_SPECIFICATT_BAUDRATE = "BaudRate";
        private readonly string ELEMENT_SPECIFICATT_PARITY = "Parity";
        private readonly string ELEMENT_SPECIFICATT_DATABITS = "DataBits";
        private readonly string ELEMENT_SPECIFICATT_STOPBITS = "StopBits";
        private readonly string ELEMENT_SPECIFICATT_READTIMEOUT = "ReadTimeout";
        private readonly string ELEMENT_SPECIFICATT_POSRATIO = "PosRatio";
        private SkaraSettingForm m_SettingForm;
        protected string m_ReadData = "";
        public virtual string ReadData
        {
            get { return m_ReadData; }
        }
        public delegate void DelegateOnNotify(String aMessage);
        public delegate void DelegateOnReadData(string aMessage);

        /// <summary>
        /// Constructor
        /// </summary>
        public UTSkara()
        {           
            // Defaults that stay in force when LoadSetting finds no device element to read.
            m_bSkipTimeOut = false;
            m_PortName = "COM3";
            m_BaudRate = 9600;
            m_Parity = (int)Parity.None;
            m_DataBits = 8;
            m_StopBits = (int)StopBits.One;
            m_ReadTimeout = 1000;
            m_DelegateOnReadData = null;
            m_OnResponse = null;
            m_OnShowMessage = null;
            m_ReadData = "";
            m_SerialPort = new UTRS232();
            m_SettingForm = new SkaraSettingForm(this);
            // Pressing apply on the setting form runs SaveSetting, which writes the current fields
            // into the device element.
            m_SettingForm.OnApplySetting = new SkaraSettingForm.DelegateOnApplySetting(SaveSetting);
            // Overrides the defaults above from m_Element when it is set, then refreshes the form
            // so it shows the loaded values.
            LoadSetting();
        }
        ~UTSkara()
        {
            // Dispose sets m_SerialPort to null, so when Dispose has already run, this call skips
            // the port and form work.
            this.Dispose();
        }

        public virtual DelegateOnNotify OnResponse
        {
            set
            {
                m_OnResponse = value;
            }
        }

        public virtual DelegateOnNotify OnShowMessage
        {
            set
            {
                m_OnShowMessage = value;
            }
        }

        public override void Dispose()
        {
            // The form is disposed only inside this branch, so both are released together; the
            // nulls let Initiate and GetSetupForm rebuild them later.
            if (null != m_SerialPort)
            {
                m_SerialPort.Close();
                if (null != m_SettingForm)
                {
                    m_SettingForm.Dispose();
                }
                m_SettingForm = null;
                m_SerialPort.Dispose();
                m_SerialPort = null;
            }
            base.Dispose();
        }

        public override bool Initiate()
        {
            bool bResult = false;
            // Rebuilds the port after Dispose so the device can be initiated again.
            if (null == m_SerialPort) m_SerialPort = new UTRS232();
            if (null != m_SerialPort)
            {
                // Initiate is the point where the stored fields reach the port; changes made
                // through SetParameter take effect only here.
                m_SerialPort.PortName = m_PortName;
                m_SerialPort.BaudRate = m_BaudRate;
                m_SerialPort.Parity = (Parity)m_Parity;
                m_SerialPort.DataBits = m_DataBits;
                m_SerialPort.StopBits = (StopBits)m_StopBits;
                m_SerialPort.ReadTimeOut = m_ReadTimeout;
                // These two handlers are how replies and timeouts flow back into m_Done, m_Command
                // and m_Speed; without them no command would ever report completion.
                m_SerialPort.OnResponse = new UTRS232.DelegateOnNotify(HandleOnResponse);
                m_SerialPort.OnTimeOut = new UTRS232.DelegateOnNotify(HandleOnTimeOut);
                m_SerialPort.DtrEnable = true;
                m_SerialPort.RtsEnable = true;
                // The result returned is the base class's; the port is not opened here, only
                // configured.
                bResult = base.Initiate();
                if (false == bResult)
                {
                    UtLogHandler.Instance().HandleWarning(new UtException("Reader initial fail"), null);
                    if (null != m_OnShowMessage)
                    {
                        m_OnShowMessage("Skara initial fail");
                    }
                }
            }
            // Clears any state left over from an earlier session so IsDone and IsCommand start
            // false.
            m_Done = false;
            m_Command = false;

            return bResult;
        }

        public override bool GetParameter(string aParameter, ref object aValue)
        {
            // Keys match the XML attribute names; PosRatio is not among them and falls through to
            // the base class.
            if (aParameter == ELEMENT_SPECIFICATT_COMPORT)
            {
                aValue = m_PortName;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_BAUDRATE)
            {
                aValue = m_BaudRate;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_PARITY)
            {
                aValue = m_Parity;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_DATABITS)
            {
                aValue = m_DataBits;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_STOPBITS)
            {
                aValue = m_StopBits;
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_READTIMEOUT)
            {
                aValue = m_ReadTimeout;
                return true;
            }
            else
                return base.GetParameter(aParameter, ref aValue);
        }

        /// <summary>
        /// Only the fields change; the open port keeps its old settings until the next Initiate.
        /// Values go through Convert, so the string "9600" and the int 9600 both set m_BaudRate to
        /// 9600, while text that is not a number throws to the caller.
        /// </summary>
        public override bool SetParameter(string aParameter, object aValue)
        {
            if (aParameter == ELEMENT_SPECIFICATT_COMPORT)
            {
                m_PortName = Convert.ToString(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_BAUDRATE)
            {
                m_BaudRate = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_PARITY)
            {
                m_Parity = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_DATABITS)
            {
                m_DataBits = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_STOPBITS)
            {
                m_StopBits = Convert.ToInt32(aValue);
                return true;
            }
            else if (aParameter == ELEMENT_SPECIFICATT_READTIMEOUT)
            {
                m_ReadTimeout = Convert.ToInt32(aValue);
                return true;
            }
            else
                return base.SetParameter(aParameter, aValue);
        }

        /// <summary>
        /// open com port to connect
        /// </summary>
        /// <returns></returns>
        public virtual bool Connect()
        {
            bool bResult = false;
            if (null != m_SerialPort)
            {
                // An already open port counts as connected, and Clear and SwitchUI are not called
                // again.
                if (m_SerialPort.IsOpen)
                {
                    bResult = true;
                }
                else
                {
                    try
                    {
                        m_SerialPort.Open();
                        this.Clear();
                        bResult = m_SerialPort.IsOpen;
                        // Tells the setting form whether the port actually opened.
                        m_SettingForm.SwitchUI(bResult);
                    }
                    catch (Exception exp)
                    {
                        // Open failures are logged rather than thrown, and Connect returns false.
                        UtLogHandler.Instance().HandleWarning(new UtException(exp.GetBaseException().ToString()), null);
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// close com port to disconnect
        /// </summary>
        public virtual void DisConnect()
        {
            // Does nothing when the port is already closed or has been disposed.
            if (null != m_SerialPort && m_SerialPort.IsOpen)
            {
                m_SerialPort.Close();
                m_SettingForm.SwitchUI(false);
            }
        }

        public virtual void Clear()
        {
            if (null != m_SerialPort)
            {
                m_SerialPort.Clear();
            }
        }

        public void LoadSetting()
        {
            // The device element may be either XML model; the matching LoadSpecificAttribute
            // overload is chosen by its runtime type.
            if (null != m_Element)
            {
                XmlElement pElement = m_Element as XmlElement;
                if (null != pElement)
                {
                    // Initial Settings
                    LoadSpecificAttribute(pElement);
                }
                else
                {
                    XElement xElement = m_Element as XElement;
                    if (null != xElement)
                    {
                        // Initial Settings
                        LoadSpecificAttribute(xElement);
                    }
                }
            }
            if (null != m_SettingForm)
            {
                // Refreshes the form even when nothing was loaded, so it always shows the current
                // field values.
                m_SettingForm.RefleshParameter();
            }
        }
        
        public void SaveSetting()
        {
            // CollectionParameter runs first only when the form is visible, so anything it changes
            // is in place before the attributes are written.
            if (null != m_SettingForm && true == m_SettingForm.Visible)
            {
                m_SettingForm.CollectionParameter();
            }
            if (null != m_Element)
            {
                XmlElement pElement = m_Element as XmlElement;
                if (null != pElement)
                {
                    // Settings are written into the device element itself, where LoadSetting
                    // reads them.
                    UpdateSpecificAttribute(pElement);
                }
                else
                {
                    XElement pXElement = m_Element as XElement;
                    if (null != pXElement)
                    {
                        UpdateSpecificAttribute(pXElement);
                    }
                }
            }
        }

        public override iSetupForm GetSetupForm()
        {
            // Recreates the form if Dispose released it.
            if (null == m_SettingForm) m_SettingForm = new SkaraSettingForm(this);
            return m_SettingForm;
        }

        public void Home()
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    // Every command follows this pattern: lock the port object, clear m_Done, set
                    // m_Command, send, unlock. A caller waits for completion by polling IsDone.
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    m_SerialPort.Send("HOME" + "<EOF>");
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void GetSpeed()
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // The reply carrying the value is parsed in HandleOnResponse; read Speed after
                    // the "spd" reply has arrived.
                    m_SerialPort.Send("GetSpeed" + "<EOF>");
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        /// <summary>
        /// With bDown false, only the box number is sent. Otherwise the four shift offsets follow,
        /// formatted with a decimal point whatever the culture. For example, Box(3) sends
        /// "Box,3,0,0,0,0&lt;EOF&gt;".
        /// </summary>
        public void Box(int iBox, bool bDown = true,
            double shiftx = 0, double shifty = 0, double shiftz = 0, double shiftc = 0)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // A false bDown sends the "BDox" form with the box number only; the shift
                    // offsets are sent only in the "Box" form.
                    if (bDown == false)
                        m_SerialPort.Send(string.Format("BDox,{0}" + "<EOF>", iBox));
                    else
                        m_SerialPort.Send(string.Format(CultureInfo.InvariantCulture, "Box,{0},{1},{2},{3},{4}" + "<EOF>", iBox,
                            shiftx , shifty , shiftz , shiftc));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }
        public void Table(int iA, bool bDown = true)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // Table(2) sends "Table,2<EOF>" and Table(2, false) sends "TDable,2<EOF>".
                    if (bDown == false)
                        m_SerialPort.Send(string.Format("TDable,{0}" + "<EOF>", iA));
                    else
                        m_SerialPort.Send(string.Format("Table,{0}" + "<EOF>", iA));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void Align(int iA, bool bDown = true)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // Same two forms as Table: Align(1) sends "Align,1<EOF>", Align(1, false)
                    // sends "ADlign,1<EOF>".
                    if (bDown == false)
                        m_SerialPort.Send(string.Format("ADlign,{0}" + "<EOF>", iA));
                    else
                        m_SerialPort.Send(string.Format("Align,{0}" + "<EOF>", iA));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void AllSpeed(int iSpeed)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // AllSpeed(50) sends "AllSpeed,50<EOF>".
                    m_SerialPort.Send(string.Format("AllSpeed,{0}" + "<EOF>", iSpeed));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void ZDown(string sDist)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // The distance string is inserted as given, so the caller controls its number
                    // format; ZDown("1.5") sends "ZDown,1.5<EOF>".
                    m_SerialPort.Send(string.Format("ZDown,{0}" + "<EOF>", sDist));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void ZUp(string sDist)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // ZUp("2") sends "ZUp,2<EOF>"; the text is not checked or converted.
                    m_SerialPort.Send(string.Format("ZUp,{0}" + "<EOF>", sDist));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void XShift(string sDist)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // XShift("0.5") sends "XShift,0.5<EOF>".
                    m_SerialPort.Send(string.Format("XShift,{0}" + "<EOF>", sDist));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void YShift(string sDist)
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // YShift("0.5") sends "YShift,0.5<EOF>".
                    m_SerialPort.Send(string.Format("YShift,{0}" + "<EOF>", sDist));
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        public void Stop()
        {
            if (null != m_SerialPort)
            {
                if (m_SerialPort.IsOpen)
                {
                    Monitor.Enter(m_SerialPort);
                    m_Done = false;
                    m_Command = true;
                    // Stop clears m_Done like any other command, so after a Stop, IsDone becomes
                    // true again only on a later "DONE" reply.
                    m_SerialPort.Send("Stop" + "<EOF>");
                    Monitor.Exit(m_SerialPort);
                }
            }
        }

        private void HandleOnResponse(string aMessage)
        {
            // Subscribers see every raw reply before it is parsed; a single reply can both update
            // the speed and mark completion.
            if (null != m_OnResponse) m_OnResponse(aMessage);
            if (aMessage.Contains("spd"))
            {
                // Example: the reply "spd=200" splits on '=' into "spd" and "200", so m_Speed
                // becomes 200.
                String[] sParts = aMessage.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                m_Speed = Convert.ToInt32(sParts[1]);
     
            }
            // Any reply containing "DONE" ends the current command, whichever command it belongs
            // to.
            if (aMessage.Contains("DONE"))
            {
                m_Command = false;
                m_Done = true;
            }
        }
        
        private void HandleOnTimeOut(string aMessage)
        {
            // A reported timeout leaves m_Done false and m_Command true, so a caller polling
            // IsDone gets no completion from it.
            if (false == m_bSkipTimeOut)
            {
                UtLogHandler.Instance().HandleMessage("time out", null);
                // Subscribers to OnResponse get the fixed text "No Read", and the port's own
                // message goes to OnShowMessage.
                if (null != m_OnResponse) m_OnResponse("No Read");
                if (null != m_OnShowMessage) m_OnShowMessage(aMessage);
            }
            else
            {
                m_bSkipTimeOut = false;
            }
        }

        protected override bool LoadSpecificAttribute(XmlElement pXmlElement)
        {
            bool bResult = false;
            if (null != pXmlElement)
            {
                try
                {
                    // A missing attribute yields no number to convert, so the conversion throws;
                    // the catch logs it and returns false, keeping the fields assigned before the
                    // failure.
                    m_PortName = pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_COMPORT);
                    m_BaudRate = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_BAUDRATE));
                    m_Parity = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_PARITY));
                    m_DataBits = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_DATABITS));
                    m_StopBits = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_STOPBITS));
                    m_ReadTimeout = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_READTIMEOUT));
                    // PosRatio is parsed with the invariant culture, so "0.5" gives 0.5 whatever
                    // the machine's locale.
                    if (pXmlElement.HasAttribute(ELEMENT_SPECIFICATT_POSRATIO)) m_Ration = Convert.ToDouble(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_POSRATIO), CultureInfo.InvariantCulture);
                    else m_Ration = 1.0;
                    bResult = true;
                }
                catch (Exception exp)
                {
                    UtLogHandler.Instance().HandleLog(LOG_TYPE.LOG_TYPE_WARNING, new UtException(exp.GetBaseException().ToString()), null);
                }
            }
            return bResult;
        }

        protected override bool UpdateSpecificAttribute(XmlElement pXmlElement)
        {
            bool bResult = false;
            if (null != pXmlElement)
            {
                // Writes the six port settings; a PosRatio attribute already on the element is
                // left as it is.
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_COMPORT, m_PortName);
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_BAUDRATE, m_BaudRate.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_PARITY, m_Parity.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_DATABITS, m_DataBits.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_STOPBITS, m_StopBits.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_READTIMEOUT, m_ReadTimeout.ToString());
                bResult = true;
            }
            return bResult;
        }

        protected override bool LoadSpecificAttribute(XElement pXElement)
        {
            bool bResult = false;
            if (null != pXElement)
            {
                try
                {
                    // A missing attribute makes Attribute return null, and reading Value then
                    // throws into the catch below, which logs the error and returns false.
                    m_PortName = pXElement.Attribute(ELEMENT_SPECIFICATT_COMPORT).Value;
                    m_BaudRate = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_BAUDRATE).Value);
                    m_Parity = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_PARITY).Value);
                    m_DataBits = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_DATABITS).Value);
                    m_StopBits = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_STOPBITS).Value);
                    m_ReadTimeout = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_READTIMEOUT).Value);
                    // The presence check for PosRatio runs on an XmlElement copy. If the copy is
                    // null, the HasAttribute call throws into the catch, leaving the six fields
                    // loaded and m_Ration unchanged.
                    XmlElement pElement = this.XtoXml(pXElement);
                    if (pElement.HasAttribute(ELEMENT_SPECIFICATT_POSRATIO)) m_Ration = Convert.ToDouble(pXElement.Attribute(ELEMENT_SPECIFICATT_POSRATIO).Value, CultureInfo.InvariantCulture);
                    else m_Ration = 1.0;
                    bResult = true;
                }
                catch (Exception exp)
                {
                    UtLogHandler.Instance().HandleLog(LOG_TYPE.LOG_TYPE_WARNING, new UtException(exp.GetBaseException().ToString()), null);
                }
            }
            return bResult;
        }

        protected XmlElement XtoXml(XElement pXElement)
        {
            if (pXElement == null)
                return null;
            XmlElement returnVal = null;
            XmlReader xmlReader = null;
            try
            {
                // Copies the element into a new XmlDocument by reading it node by node; any
                // failure is swallowed and null is returned, and the reader is closed in every
                // case.
                xmlReader = pXElement.CreateReader();
                XmlDocument xdoc = new XmlDocument();
                returnVal = xdoc.ReadNode(xmlReader) as XmlElement;
            }
            catch
            {
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }

            return returnVal;
        }

        protected override bool UpdateSpecificAttribute(XElement pXElement)
        {
            bool bResult = false;
            if (null != pXElement)
            {
                // SetAttributeValue adds each attribute or replaces its value, converting the ints
                // to text.
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_COMPORT, m_PortName);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_BAUDRATE, m_BaudRate);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_PARITY, m_Parity);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_DATABITS, m_DataBits);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_STOPBITS, m_StopBits);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_READTIMEOUT, m_ReadTimeout);
                bResult = true;
            }
            return bResult;
        }
    

        /// <summary>
        /// Unlike SetParameter, these setters change the port immediately as well as the stored
        /// field, so SaveSetting persists them too.
        /// </summary>
        public string PortName
        {
            get { return m_SerialPort.PortName; }
            set
            {
                m_SerialPort.PortName = value;
                m_PortName = value;
            }
        }

        public int BaudRate
        {
            get { return m_SerialPort.BaudRate; }
            set
            {
                m_SerialPort.BaudRate = value;
                m_BaudRate = value;
            }
        }

        public Parity Parity
        {
            get { return m_SerialPort.Parity; }
            set
            {
                m_SerialPort.Parity = value;
                m_Parity = (int)value;
            }
        }

        public int DataBits
        {
            get { return m_SerialPort.DataBits; }
            set
            {
                m_SerialPort.DataBits = value;
                m_DataBits = value;
            }
        }

        public StopBits StopBits
        {
            get { return m_SerialPort.StopBits; }
            set
            {
                m_SerialPort.StopBits = value;
                m_StopBits = (int)value;
            }
        }

        public int ReadTimeOut
        {
            // Getters here read the port object, not the stored fields.
            get { return m_SerialPort.ReadTimeOut; }
            set
            {
                m_SerialPort.ReadTimeOut = value;
                m_ReadTimeout = value;
            }
        }
        public bool IsOpen
        {
            get { return m_SerialPort.IsOpen; }
        }

        public DelegateOnReadData OnReadData
        {
            set { m_DelegateOnReadData = value; }
        }

        public DelegateOnReadData OnGetResult
        {
            set { m_DelegateOnGetResult = value; }
        }

        /// <summary>
        /// Set true only by a "DONE" reply and cleared by each command, so a caller polls this
        /// after sending to wait for the command to finish.
        /// </summary>
        public bool IsDone
        {
            get { return m_Done; }
        }
        public int Speed
        {
            get { return m_Speed; }
        }
        public bool IsCommand
        {
            get { return m_Command; }
        }

        /// <summary>
        /// Exposes the ratio loaded from PosRatio; nothing in this class applies it to the commands
        /// it sends.
        /// </summary>
        public double Ration
        {
            get { return m_Ration; }
        }
    }
}
