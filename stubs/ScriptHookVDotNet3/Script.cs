// Stand-in for the game and its script API: the script base class. The host creates the script, then
// raises Tick once a frame and KeyDown on each key, as the game does.
using System;
using System.Threading;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        // Blocks the calling script for ms milliseconds of real time.
        public static void Wait(int ms)
        {
            Thread.Sleep(ms);
        }

        // The host's part.
        public void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseKeyDown(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }
    }
}
