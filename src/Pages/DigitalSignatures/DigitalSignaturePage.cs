using System.Windows.Forms;

namespace Seagull.Security.Pages.DigitalSignatures
{
    /// <summary>
    /// The digital signatures tab. Its feature is not licensed here, so the Security Center removes the tab and
    /// the page edits nothing.
    /// </summary>
    internal class DigitalSignaturePage : UserControl
    {
        public event ModifiedEventHandler Modified;

        public void DataIn(SecurityXmlDoc xmlDoc)
        {
        }
    }
}
