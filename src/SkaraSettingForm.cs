/*
 * Builds the settings dialog for a UTSkara device as a two-column table, with one label and one
 * input per port setting, then an Apply button and a connection-state label. RefleshParameter
 * copies the device's values into the inputs through GetParameter. CollectionParameter hands the
 * inputs back through SetParameter. Apply only calls the callback set through OnApplySetting, so
 * the device decides what applying means. Each input is named after its parameter key, which is
 * how the tests find the controls.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace DRAVALIN.Device
{
    /// <summary>
    /// The settings dialog of UTSkara: shows the six port settings, hands them back on Apply, and
    /// shows whether the port is connected.
    /// </summary>
    public class SkaraSettingForm : Form, iSetupForm
    {
        /// <summary>
        /// Takes no arguments, so a handler gets the shown values only by asking the form, for
        /// example through CollectionParameter.
        /// </summary>
        public delegate void DelegateOnApplySetting();

        private UTSkara m_Device;
        private DelegateOnApplySetting m_OnApplySetting;
        private TextBox m_PortName = new TextBox();
        /// <summary>
        /// Field initializers run before the constructor body, so every input exists by the time
        /// AddRow places it.
        /// </summary>
        private NumericUpDown m_BaudRate = NewNumber();
        /// <summary>
        /// The list holds the enum values themselves, so SelectedItem can be set from, and compared
        /// with, Parity values.
        /// </summary>
        private ComboBox m_Parity = NewList(typeof(Parity));
        private NumericUpDown m_DataBits = NewNumber();
        private ComboBox m_StopBits = NewList(typeof(StopBits));
        private NumericUpDown m_ReadTimeout = NewNumber();
        private Label m_State = new Label();

        public SkaraSettingForm(UTSkara aDevice)
        {
            m_Device = aDevice;
            Text = "Skara Setting";
            TableLayoutPanel pLayout = new TableLayoutPanel();
            pLayout.ColumnCount = 2;
            pLayout.Dock = DockStyle.Fill;
            AddRow(pLayout, "COMPort", m_PortName);
            AddRow(pLayout, "BaudRate", m_BaudRate);
            AddRow(pLayout, "Parity", m_Parity);
            AddRow(pLayout, "DataBits", m_DataBits);
            AddRow(pLayout, "StopBits", m_StopBits);
            AddRow(pLayout, "ReadTimeout", m_ReadTimeout);
            Button pApply = new Button();
            pApply.Name = "Apply";
            pApply.Text = "Apply";
            // If no handler has been set, clicking Apply does nothing.
            pApply.Click += delegate
            {
                if (null != m_OnApplySetting) m_OnApplySetting();
            };
            pLayout.Controls.Add(pApply);
            m_State.Name = "State";
            m_State.AutoSize = true;
            pLayout.Controls.Add(m_State);
            Controls.Add(pLayout);
            // The label reads "Not connected" until the device calls SwitchUI with true.
            SwitchUI(false);
        }

        public DelegateOnApplySetting OnApplySetting
        {
            set { m_OnApplySetting = value; }
        }

        /// <summary>
        /// Convert turns a null result into 0 or an empty string. The casts unbox whatever the
        /// device stored; a boxed int unboxes as the enum.
        /// </summary>
        public void RefleshParameter()
        {
            m_PortName.Text = Convert.ToString(GetParameter("COMPort"));
            // The full Int32 range set by NewNumber keeps this assignment from throwing for any
            // int the device returns.
            m_BaudRate.Value = Convert.ToInt32(GetParameter("BaudRate"));
            m_Parity.SelectedItem = (Parity)GetParameter("Parity");
            m_DataBits.Value = Convert.ToInt32(GetParameter("DataBits"));
            m_StopBits.SelectedItem = (StopBits)GetParameter("StopBits");
            m_ReadTimeout.Value = Convert.ToInt32(GetParameter("ReadTimeout"));
        }

        /// <summary>
        /// Number fields are handed over as decimal and lists as the selected enum value.
        /// SelectedItem is null if nothing is selected.
        /// </summary>
        public void CollectionParameter()
        {
            m_Device.SetParameter("COMPort", m_PortName.Text);
            m_Device.SetParameter("BaudRate", m_BaudRate.Value);
            m_Device.SetParameter("Parity", m_Parity.SelectedItem);
            m_Device.SetParameter("DataBits", m_DataBits.Value);
            m_Device.SetParameter("StopBits", m_StopBits.SelectedItem);
            m_Device.SetParameter("ReadTimeout", m_ReadTimeout.Value);
        }

        public void SwitchUI(bool aConnected)
        {
            m_State.Text = aConnected ? "Connected" : "Not connected";
        }

        /// <summary>
        /// The value starts as null and the bool result is ignored, so an unknown key yields null.
        /// </summary>
        private object GetParameter(string aParameter)
        {
            object pValue = null;
            m_Device.GetParameter(aParameter, ref pValue);
            return pValue;
        }

        /// <summary>
        /// The control's Name is the same string as the label and the parameter key.
        /// </summary>
        private static void AddRow(TableLayoutPanel aLayout, string aName, Control aControl)
        {
            Label pLabel = new Label();
            pLabel.Text = aName;
            pLabel.AutoSize = true;
            aControl.Name = aName;
            aLayout.Controls.Add(pLabel);
            aLayout.Controls.Add(aControl);
        }

        private static NumericUpDown NewNumber()
        {
            NumericUpDown pNumber = new NumericUpDown();
            // A NumericUpDown throws when Value is set outside Minimum to Maximum, so the range
            // covers every int.
            pNumber.Minimum = int.MinValue;
            pNumber.Maximum = int.MaxValue;
            return pNumber;
        }

        private static ComboBox NewList(Type aEnum)
        {
            ComboBox pList = new ComboBox();
            // DropDownList blocks typed text, so SelectedItem is always a listed enum value or
            // null.
            pList.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (object pValue in Enum.GetValues(aEnum)) pList.Items.Add(pValue);
            return pList;
        }
    }
}
