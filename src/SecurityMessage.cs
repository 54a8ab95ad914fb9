/*
 * Shows a Security Center message box whose text, buttons and icon all follow from one message
 * number.
 */
using System.Windows.Forms;
using Seagull.Security.Properties;

namespace Seagull.Security
{
    /// <summary>
    /// The Security Center's message boxes. Each text is the resource of the same name, with the
    /// arguments put in its placeholders.
    /// </summary>
    internal static class SecurityMessage
    {
        public enum MsgNum
        {
            ErrorOnApply,
            MSG1000,
            MSG1001,
            MSG1002,
            MSG1003,
            MSG1007,
            MSG1008,
            MSG1009,
            MSG1010,
            MSG1011,
            MSG1012,
            MSG1013
        }

        public static DialogResult Show(MsgNum msgNum, params string[] args)
        {
            // The resource key is the enum member name: MsgNum.MSG1001 reads resource "MSG1001",
            // and its {0} takes args[0]; too few args for the placeholders makes string.Format
            // throw FormatException.
            string text = string.Format(Resources.ResourceManager.GetString(msgNum.ToString(), Resources.Culture), args);
            // Only MSG1001 and MSG1011 ask Yes/No, so only they can return Yes or No; every other
            // number shows a single OK button.
            switch (msgNum)
            {
                case MsgNum.MSG1001:
                case MsgNum.MSG1011:
                    return MessageBox.Show(text, Resources.SecurityCenter, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                case MsgNum.MSG1000:
                case MsgNum.MSG1009:
                    return MessageBox.Show(text, Resources.SecurityCenter, MessageBoxButtons.OK, MessageBoxIcon.Information);
                default:
                    return MessageBox.Show(text, Resources.SecurityCenter, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
