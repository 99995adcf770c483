using System.Linq;
using System.Windows.Forms;
using PubgTool;
using Xunit;

namespace ExternalUpdater.Tests
{
    public class GlassMessageBoxTests
    {
        static string[] Captions(Form dialog)
        {
            return dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).SelectMany(c => c.Controls.OfType<GlassButton>()).Select(b => b.Text).ToArray();
        }

        [Fact]
        public void KeysAndClicksGiveTheButtonsResult()
        {
            Assert.Equal(DialogResult.No, Ui.Answer(() => GlassMessageBox.Show("Delete?", "Test", MessageBoxButtons.YesNo), d => Ui.Press(d, Keys.Escape)));
            Assert.Equal(DialogResult.No, Ui.Answer(() => GlassMessageBox.Show("Save?", "Test", MessageBoxButtons.YesNoCancel, MessageBoxDefaultButton.Button2), d => Ui.Press(d, Keys.Enter)));
            Assert.Equal(DialogResult.OK, Ui.Answer(() => GlassMessageBox.Show("Done"), d => d.AcceptButton.PerformClick()));
        }

        [Fact]
        public void ButtonTextsFollowTheLanguage()
        {
            string[] captions = null;
            Ui.Answer(() => GlassMessageBox.Show("?", "Test", MessageBoxButtons.YesNo), d => { captions = Captions(d); d.Close(); });
            Assert.Equal(new[] { "نعم", "لا" }, captions);
            GlassTheme.PreviewMode = true;
            GlassLanguage.SetLanguage(false);
            try
            {
                Ui.Answer(() => GlassMessageBox.Show("?", "Test", MessageBoxButtons.YesNo), d => { captions = Captions(d); d.Close(); });
                Assert.Equal(new[] { "Yes", "No" }, captions);
            }
            finally { GlassLanguage.SetLanguage(true); }
        }
    }
}
