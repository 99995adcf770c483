/*
 * Opens GlassMessageBox dialogs on an STA thread through Ui.Answer, and checks which DialogResult
 * each key press, close or click produces. It also checks that the button captions follow the
 * current GlassLanguage.
 */
using System.Linq;
using System.Windows.Forms;
using PubgTool;
using Xunit;

namespace ExternalUpdater.Tests
{
    public class GlassMessageBoxTests
    {
        /// <summary>The button captions of a YesNo dialog, read while it shows.</summary>
        static string[] YesNoCaptions()
        {
            string[] captions = null;
            Ui.Answer(() => GlassMessageBox.Show("?", "Test", MessageBoxButtons.YesNo), dialog =>
            {
                // The buttons sit two container levels below the dialog, so the query flattens two
                // levels of children before picking the GlassButtons.
                captions = dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).SelectMany(c => c.Controls.OfType<GlassButton>()).Select(b => b.Text).ToArray();
                dialog.Close();
            });
            return captions;
        }

        [Fact]
        public void KeysAndClicksGiveTheButtonsResult()
        {
            // For a YesNo box, both Escape and closing the window give No.
            Assert.Equal(DialogResult.No, Ui.Answer(() => GlassMessageBox.Show("Delete?", "Test", MessageBoxButtons.YesNo), d => Ui.Press(d, Keys.Escape)));
            Assert.Equal(DialogResult.No, Ui.Answer(() => GlassMessageBox.Show("Delete?", "Test", MessageBoxButtons.YesNo), d => d.Close()));
            // With Button2 as the default, Enter picks No in a YesNoCancel box.
            Assert.Equal(DialogResult.No, Ui.Answer(() => GlassMessageBox.Show("Save?", "Test", MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button2), d => Ui.Press(d, Keys.Enter)));
            // The one-argument Show offers an OK button as the accept button.
            Assert.Equal(DialogResult.OK, Ui.Answer(() => GlassMessageBox.Show("Done"), d => d.AcceptButton.PerformClick()));
        }

        [Fact]
        public void ButtonTextsFollowTheLanguage()
        {
            // Arabic is the default language, so the captions are Arabic before any switch.
            Assert.Equal(new[] { "نعم", "لا" }, YesNoCaptions());
            GlassTheme.PreviewMode = true;
            GlassLanguage.SetLanguage(false);
            try
            {
                Assert.Equal(new[] { "Yes", "No" }, YesNoCaptions());
            }
            finally { GlassLanguage.SetLanguage(true); }
        }
    }
}
