using System.Windows.Forms;

namespace Seagull.Security.Pages.Encryption
{
    /// <summary>
    /// The encryption tab. Its feature is not licensed here, so the Security Center removes the tab and
    /// the page edits nothing.
    /// </summary>
    internal class EncryptionPage : UserControl
    {
        public event ModifiedEventHandler Modified;

        public void DataIn(SecurityXmlDoc xmlDoc)
        {
        }
    }
}
