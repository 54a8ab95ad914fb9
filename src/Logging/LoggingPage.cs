using System.Windows.Forms;

namespace Seagull.Security.Logging
{
    /// <summary>
    /// The logging tab. Its feature is not licensed here, so the Security Center removes the tab and
    /// the page edits nothing.
    /// </summary>
    internal class LoggingPage : UserControl
    {
        public event ModifiedEventHandler Modified;

        public void DataIn(SecurityXmlDoc xmlDoc)
        {
        }
    }
}
