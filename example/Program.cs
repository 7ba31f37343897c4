using System;
using System.Threading;
using System.Xml;

namespace DRAVALIN.Device.Example
{
    /// <summary>
    /// Does the host's part for UTSkara: hands it the device element of the configuration file
    /// named on the command line, connects, sends a few commands, opens the setup form and saves
    /// the file when the form closes.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] aArgs)
        {
            XmlDocument pDocument = new XmlDocument();
            pDocument.Load(aArgs[0]);
            UTSkara pSkara = new UTSkara();
            pSkara.Element = pDocument.DocumentElement;
            pSkara.LoadSetting();
            pSkara.OnResponse = delegate(string aMessage) { Console.WriteLine("reply: " + aMessage); };
            pSkara.OnShowMessage = delegate(string aMessage) { Console.WriteLine("message: " + aMessage); };
            if (false == pSkara.Initiate() || false == pSkara.Connect())
            {
                Console.WriteLine("cannot connect to " + pSkara.PortName);
                pSkara.Dispose();
                return 1;
            }
            pSkara.Home();
            WaitForDone(pSkara);
            pSkara.AllSpeed(50);
            WaitForDone(pSkara);
            pSkara.GetSpeed();
            WaitForDone(pSkara);
            Console.WriteLine("speed: " + pSkara.Speed);
            pSkara.Box(1);
            WaitForDone(pSkara);
            pSkara.GetSetupForm().ShowDialog();
            pDocument.Save(aArgs[0]);
            pSkara.DisConnect();
            pSkara.Dispose();
            return 0;
        }

        /// <summary>
        /// Waits for the arm's "DONE", at most five seconds.
        /// </summary>
        private static void WaitForDone(UTSkara aSkara)
        {
            for (int i = 0; i < 500 && false == aSkara.IsDone; i++)
            {
                Thread.Sleep(10);
            }
        }
    }
}
