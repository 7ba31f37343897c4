/*
 * Checks the form that UTSkara returns from GetSetupForm. It must show the settings loaded from
 * CONFIG, and Apply must pass edited values to the device and into its XML element. Controls are
 * found by the names the form gives them, which equal the parameter keys.
 */
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using Xunit;
using static DRAVALIN.Device.Tests.SkaraTestSupport;

namespace DRAVALIN.Device.Tests
{
    /// <summary>
    /// The settings form as UTSkara hands it out; it needs a display (Xvfb). Connect and
    /// DisConnect switching it are tested in ArmTests.
    /// </summary>
    public class SettingFormTests
    {
        /// <summary>
        /// Searches nested controls. Indexing [0] throws if no control has that name.
        /// </summary>
        private static Control Find(Form aForm, string aName)
        {
            return aForm.Controls.Find(aName, true)[0];
        }

        [Fact]
        public void TheFormShowsTheLoadedSettings()
        {
            using (UTSkara pSkara = NewSkara(NewElement(CONFIG)))
            {
                Form pForm = (Form)pSkara.GetSetupForm();
                Assert.Equal("/dev/ttyS4", Find(pForm, "COMPort").Text);
                Assert.Equal(19200, ((NumericUpDown)Find(pForm, "BaudRate")).Value);
                // Parity='2' in CONFIG is Parity.Even and StopBits='2' is StopBits.Two, by the
                // enums' numeric values.
                Assert.Equal(Parity.Even, ((ComboBox)Find(pForm, "Parity")).SelectedItem);
                Assert.Equal(7, ((NumericUpDown)Find(pForm, "DataBits")).Value);
                Assert.Equal(StopBits.Two, ((ComboBox)Find(pForm, "StopBits")).SelectedItem);
                Assert.Equal(300, ((NumericUpDown)Find(pForm, "ReadTimeout")).Value);
            }
        }

        [Fact]
        public void ApplyHandsTheShownValuesToTheDeviceAndItsConfiguration()
        {
            XmlElement pElement = NewElement(CONFIG);
            using (UTSkara pSkara = NewSkara(pElement))
            {
                Form pForm = (Form)pSkara.GetSetupForm();
                // PerformClick raises Click only when the button can be selected, which needs a
                // visible form.
                pForm.Show();
                Find(pForm, "COMPort").Text = "/dev/ttyUSB0";
                ((NumericUpDown)Find(pForm, "BaudRate")).Value = 115200;
                ((ComboBox)Find(pForm, "Parity")).SelectedItem = Parity.Odd;
                ((Button)Find(pForm, "Apply")).PerformClick();
                pForm.Hide();
                object pValue = null;
                pSkara.GetParameter("BaudRate", ref pValue);
                // The device is expected to hold the baud rate as an int, not as the form's
                // decimal.
                Assert.Equal(115200, pValue);
                Assert.Equal("/dev/ttyUSB0", pElement.GetAttribute("COMPort"));
                Assert.Equal("115200", pElement.GetAttribute("BaudRate"));
                // Parity.Odd is saved as its numeric value, 1. DataBits, left untouched, keeps its
                // loaded 7.
                Assert.Equal("1", pElement.GetAttribute("Parity"));
                Assert.Equal("7", pElement.GetAttribute("DataBits"));
            }
        }
    }
}
