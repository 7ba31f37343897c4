using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

// The forms and the arm stand-in's ports are used by one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVALIN.Device.Tests
{
    /// <summary>
    /// Starts the arm stand-in of stubs/ on a link of its own and stops it after the tests.
    /// </summary>
    public class ArmFixture : IDisposable
    {
        private Process m_Arm;
        public readonly string PortName = Path.Combine(Path.GetTempPath(), "skara-arm-" + Guid.NewGuid().ToString("N"));

        public ArmFixture()
        {
            string sArm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/skara-arm");
            m_Arm = Process.Start(new ProcessStartInfo(sArm, PortName) { UseShellExecute = false });
            Assert.True(SkaraTestSupport.WaitFor(() => File.Exists(PortName)), "the arm stand-in did not start");
        }

        public void Dispose()
        {
            m_Arm.Kill();
            m_Arm.WaitForExit();
            File.Delete(PortName);
        }
    }

    public static class SkaraTestSupport
    {
        public const string CONFIG = "COMPort='/dev/ttyS4' BaudRate='19200' Parity='2' DataBits='7' StopBits='2' ReadTimeout='300'";

        public static XmlElement NewElement(string aAttributes)
        {
            XmlDocument pDocument = new XmlDocument();
            pDocument.LoadXml("<Device " + aAttributes + " />");
            return pDocument.DocumentElement;
        }

        /// <summary>
        /// A UTSkara that a host has handed the configuration to and loaded it.
        /// </summary>
        public static UTSkara NewSkara(object aElement)
        {
            UTSkara pSkara = new UTSkara();
            pSkara.Element = aElement;
            pSkara.LoadSetting();
            return pSkara;
        }

        public static UTSkara NewConnectedSkara(string aPortName)
        {
            // A pseudo-terminal carries 8 data bits and no parity.
            UTSkara pSkara = NewSkara(NewElement("COMPort='" + aPortName + "' BaudRate='9600' Parity='0' DataBits='8' StopBits='1' ReadTimeout='300'"));
            Assert.True(pSkara.Initiate());
            Assert.True(pSkara.Connect());
            return pSkara;
        }

        /// <summary>
        /// Runs the test on a system whose culture writes a decimal comma.
        /// </summary>
        public static void InCommaCulture(Action aTest)
        {
            CultureInfo pCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                aTest();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = pCulture;
            }
        }

        public static bool WaitFor(Func<bool> aCondition)
        {
            Stopwatch pWatch = Stopwatch.StartNew();
            while (!aCondition())
            {
                if (pWatch.ElapsedMilliseconds > 5000) return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
