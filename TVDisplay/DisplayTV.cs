using System.Drawing;
using System.Windows.Forms;

namespace TVDisplay
{
    /// <summary>
    /// The video area. Its Handle is passed to the player as -wid, so the player draws into it.
    /// </summary>
    public class DisplayTV : Control
    {
        public DisplayTV()
        {
            BackColor = Color.Black;
        }
    }
}
