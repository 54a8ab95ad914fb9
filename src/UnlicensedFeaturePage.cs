/*
 * A user control holding a single label that fills it with 12 pixels of padding; setting Message
 * replaces the text shown, and reading it returns the label's current text.
 */
using System.Windows.Forms;

namespace Seagull.Security
{
    /// <summary>
    /// Shown in place of a page whose feature needs activation.
    /// </summary>
    internal class UnlicensedFeaturePage : UserControl
    {
        private Label labelMessage;

        public UnlicensedFeaturePage()
        {
            this.labelMessage = new Label();
            this.labelMessage.Dock = DockStyle.Fill;
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Padding = new Padding(12);
            this.Controls.Add(this.labelMessage);
            this.Name = "UnlicensedFeaturePage";
        }

        public string Message
        {
            get { return this.labelMessage.Text; }
            set { this.labelMessage.Text = value; }
        }
    }
}
