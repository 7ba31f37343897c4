/*
 * Runs UTSkara over the serial link of the arm process that ArmFixture starts once for the whole
 * class. Each test opens its own connected device and sends commands. It then polls IsDone or the
 * collected replies with WaitFor, which gives up after five seconds. Callbacks fire on the port's
 * reading thread, so lists they fill are locked.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;
using static DRAVALIN.Device.Tests.SkaraTestSupport;

namespace DRAVALIN.Device.Tests
{
    /// <summary>
    /// UTSkara against the arm stand-in of stubs/, through its serial port.
    /// </summary>
    public class ArmTests : IClassFixture<ArmFixture>
    {
        private readonly ArmFixture m_Arm;

        public ArmTests(ArmFixture aArm)
        {
            m_Arm = aArm;
        }

        [Fact]
        public void ConnectOpensAndDisConnectCloses()
        {
            using (UTSkara pSkara = NewConnectedSkara(m_Arm.PortName))
            {
                // The form is fetched before DisConnect so that the same label shows both states.
                // Find searches nested controls because the inputs sit inside the layout panel.
                Control pState = ((Form)pSkara.GetSetupForm()).Controls.Find("State", true)[0];
                Assert.True(pSkara.IsOpen);
                Assert.Equal("Connected", pState.Text);
                pSkara.DisConnect();
                Assert.False(pSkara.IsOpen);
                Assert.Equal("Not connected", pState.Text);
            }
            // No file exists at the ".missing" path. The test expects Initiate to succeed and only
            // Connect to fail.
            using (UTSkara pSkara = NewSkara(NewElement(CONFIG.Replace("/dev/ttyS4", m_Arm.PortName + ".missing"))))
            {
                Assert.True(pSkara.Initiate());
                Assert.False(pSkara.Connect());
            }
        }

        [Theory]
        [InlineData("Home")]
        [InlineData("ZDown")]
        public void ACommandIsPendingUntilItsDone(string aCommand)
        {
            using (UTSkara pSkara = NewConnectedSkara(m_Arm.PortName))
            {
                List<string> pSeen = new List<string>();
                // A reply reaches OnResponse before UTSkara reads it, so this is the state while
                // the command waits for its "DONE".
                pSkara.OnResponse = delegate(string aMessage)
                {
                    // The lock is needed because this runs on the port's reading thread while the
                    // test thread reads pSeen.
                    lock (pSeen) pSeen.Add(aMessage + " " + pSkara.IsCommand + " " + pSkara.IsDone);
                };
                if ("Home" == aCommand) pSkara.Home();
                else pSkara.ZDown("5");
                Assert.True(WaitFor(() => pSkara.IsDone));
                Assert.False(pSkara.IsCommand);
                // Exactly one reply is expected, "DONE", seen while IsCommand was still true and
                // IsDone still false.
                Assert.Equal(new[] { "DONE True False" }, pSeen);
            }
        }

        [Fact]
        public void GetSpeedReadsWhatAllSpeedSent()
        {
            using (UTSkara pSkara = NewConnectedSkara(m_Arm.PortName))
            {
                pSkara.AllSpeed(42);
                Assert.True(WaitFor(() => pSkara.IsDone));
                pSkara.GetSpeed();
                Assert.True(WaitFor(() => pSkara.IsDone));
                // The speed read back must be the 42 sent by AllSpeed.
                Assert.Equal(42, pSkara.Speed);
            }
        }

        [Fact]
        public void BoxSendsFractionalOffsetsWithAPointInACommaCulture()
        {
            // The culture is set on the current thread, so the whole using block, including Box's
            // number formatting, runs under de-DE.
            InCommaCulture(delegate
            {
                using (UTSkara pSkara = NewConnectedSkara(m_Arm.PortName))
                {
                    // With commas, the arm gets seven arguments where Box takes five, and does not move.
                    pSkara.Box(3, true, 1.5, -2.25, 0, 0);
                    // The test passes only if IsDone becomes true within WaitFor's five seconds.
                    Assert.True(WaitFor(() => pSkara.IsDone));
                }
            });
        }

        [Fact]
        public void AnUnansweredCommandTimesOut()
        {
            using (UTSkara pSkara = NewConnectedSkara(m_Arm.PortName))
            {
                List<string> pSeen = new List<string>();
                pSkara.OnResponse = delegate(string aMessage) { lock (pSeen) pSeen.Add("response " + aMessage); };
                pSkara.OnShowMessage = delegate(string aMessage) { lock (pSeen) pSeen.Add("message " + aMessage); };
                // "abc" is not a number. The first entry is expected to be the reply "No Read",
                // and the second the time-out message naming the 300 ms ReadTimeout from
                // NewConnectedSkara.
                pSkara.ZDown("abc");
                Assert.True(WaitFor(() => 2 <= pSeen.Count));
                Assert.Equal("response No Read", pSeen[0]);
                Assert.Contains("300 ms", pSeen[1]);
                // A time-out leaves IsDone false.
                Assert.False(pSkara.IsDone);
            }
        }

        [Fact]
        public void DisposeThenInitiateAndConnectWorksAgain()
        {
            using (UTSkara pSkara = NewConnectedSkara(m_Arm.PortName))
            {
                // Disposing inside the using block means Dispose runs a second time at its end.
                // The test expects Initiate and Connect to work again after the first call.
                pSkara.Dispose();
                Assert.True(pSkara.Initiate());
                Assert.True(pSkara.Connect());
                pSkara.Home();
                Assert.True(WaitFor(() => pSkara.IsDone));
            }
        }
    }
}
