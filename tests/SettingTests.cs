/*
 * Loads and saves the six port settings through UTSkara. Most cases run once with an XmlElement
 * and once with an XElement built from the same XML text. The tests cover values after
 * LoadSetting, the PosRatio default, loading that stops at a bad number, a round trip through
 * SetParameter and SaveSetting, and the ReadTimeOut property.
 */
using System.Xml;
using System.Xml.Linq;
using Xunit;
using static DRAVALIN.Device.Tests.SkaraTestSupport;

namespace DRAVALIN.Device.Tests
{
    public class SettingTests
    {
        /// <summary>
        /// The order matches the pValues arrays used below.
        /// </summary>
        private static readonly string[] NAMES = { "COMPort", "BaudRate", "Parity", "DataBits", "StopBits", "ReadTimeout" };

        private static object Get(UTSkara aSkara, string aParameter)
        {
            object pValue = null;
            Assert.True(aSkara.GetParameter(aParameter, ref pValue));
            return pValue;
        }

        private static object Element(bool aXElement, string aAttributes)
        {
            XmlElement pElement = NewElement(aAttributes);
            // OuterXml parsed into an XElement gives both kinds identical attributes.
            return aXElement ? (object)XElement.Parse(pElement.OuterXml) : pElement;
        }

        [Theory]
        [InlineData(false, " PosRatio='2.5'", 2.5)]
        [InlineData(false, "", 1.0)]
        [InlineData(true, " PosRatio='2.5'", 2.5)]
        [InlineData(true, "", 1.0)]
        public void LoadSettingReadsTheElement(bool aXElement, string aPosRatio, double aRation)
        {
            // PosRatio keeps its decimal point on a system whose culture writes a comma.
            InCommaCulture(delegate
            {
                using (UTSkara pSkara = NewSkara(Element(aXElement, CONFIG + aPosRatio)))
                {
                    // Parity and StopBits are expected as int 2, not enum values, because Equal on
                    // objects also compares types.
                    object[] pValues = { "/dev/ttyS4", 19200, 2, 7, 2, 300 };
                    for (int i = 0; i < NAMES.Length; i++)
                    {
                        Assert.Equal(pValues[i], Get(pSkara, NAMES[i]));
                    }
                    // Without a PosRatio attribute, Ration is expected to be 1.0.
                    Assert.Equal(aRation, pSkara.Ration);
                }
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LoadSettingStopsAtAValueThatIsNotANumber(bool aXElement)
        {
            // Replacing '19200' makes BaudRate 'fast'. COMPort, read earlier, keeps its value.
            // BaudRate and the later ReadTimeout are expected to keep 9600 and 1000.
            using (UTSkara pSkara = NewSkara(Element(aXElement, CONFIG.Replace("'19200'", "'fast'"))))
            {
                Assert.Equal("/dev/ttyS4", Get(pSkara, "COMPort"));
                Assert.Equal(9600, Get(pSkara, "BaudRate"));
                Assert.Equal(1000, Get(pSkara, "ReadTimeout"));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SetParameterValuesAreSavedWhereLoadSettingReadsThem(bool aXElement)
        {
            object pElement = Element(aXElement, CONFIG);
            using (UTSkara pSkara = NewSkara(pElement))
            {
                object[] pValues = { "/dev/ttyS1", 57600, 1, 8, 1, 250 };
                for (int i = 0; i < NAMES.Length; i++)
                {
                    Assert.True(pSkara.SetParameter(NAMES[i], pValues[i]));
                }
                object pValue = null;
                // "Speed" is not one of the six settings, so both calls are expected to return
                // false.
                Assert.False(pSkara.SetParameter("Speed", 1));
                Assert.False(pSkara.GetParameter("Speed", ref pValue));
                pSkara.SaveSetting();
                // The second device loads the same element object, so it reads what SaveSetting
                // just wrote.
                using (UTSkara pLoaded = NewSkara(pElement))
                {
                    for (int i = 0; i < NAMES.Length; i++)
                    {
                        Assert.Equal(pValues[i], Get(pLoaded, NAMES[i]));
                    }
                }
            }
        }

        [Fact]
        public void ReadTimeOutIsKeptForSaveAndInitiate()
        {
            using (UTSkara pSkara = new UTSkara())
            {
                // No element is set. The property and the "ReadTimeout" parameter are expected to
                // share one value.
                pSkara.ReadTimeOut = 1234;
                Assert.Equal(1234, Get(pSkara, "ReadTimeout"));
            }
        }
    }
}
