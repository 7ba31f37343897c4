using System.Windows.Forms;

namespace DRAVALIN.Device
{
    /// <summary>
    /// The setup form of a device, as a host opens it.
    /// </summary>
    public interface iSetupForm
    {
        DialogResult ShowDialog();
    }
}
