/*
 * A fixed-size dialog whose single label fills the window, centred. SetUserText sets the window
 * title and the label text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace rmToolCommon
{
    /// <summary>The window that says what the licence allows.</summary>
    public class LicenseInfo : Form
    {
        readonly Label userText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public LicenseInfo()
        {
            ClientSize = new Size(260, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(userText);
        }

        /// <summary>
        /// Each call replaces both the title and the text.
        /// </summary>
        public void SetUserText(string title, string text)
        {
            Text = title;
            userText.Text = text;
        }
    }
}
