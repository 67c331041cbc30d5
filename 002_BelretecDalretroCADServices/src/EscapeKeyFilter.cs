/*
 * Windows Forms message filter that sets Canceled when Escape is pressed, with modifier bits
 * masked off. It returns true for every key-down message, so all key presses are consumed while it
 * is installed.
 */
using System.Windows.Forms;

namespace Belretec.Dalretro.CADServices
{
    public class EscapeKeyFilter : IMessageFilter
    {
        public const int WM_KEYDOWN = 0x100;
        public bool Canceled;

        public bool PreFilterMessage(ref Message message)
        {
            if (message.Msg == WM_KEYDOWN)
            {
                var keyCode = (Keys)(int)message.WParam & Keys.KeyCode;
                if (message.Msg == 256 && keyCode == Keys.Escape)
                {
                    Canceled = true;
                }
                return true;
            }
            return false;
        }
    }
}
