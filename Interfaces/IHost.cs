using System.Windows.Forms;

namespace Interfaces
{
    /// <summary>
    /// Interfata ce poate fi implementata in vederea utilizarii la host-area MarcoPolo
    /// </summary>
    public interface IHost
    {
        /// <summary>
        /// Takes Windows Forms controls, so callers should invoke it on the UI thread.
        /// </summary>
        void AddPluginControl(Control control);
    }
}
