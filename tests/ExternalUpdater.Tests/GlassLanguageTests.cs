/*
 * Switches GlassLanguage to English and checks that the updater form built by Program.BuildForm is
 * translated, including text assigned after Apply. It then switches back to Arabic and checks that
 * the original strings return. The form and its status label are private statics, so they are read
 * by reflection. Changed and Revision count how many real switches occurred.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PubgTool;
using Xunit;

namespace ExternalUpdater.Tests
{
    public class GlassLanguageTests
    {
        [Fact]
        public void EnglishModeTranslatesTheUpdaterAndArabicRestoresIt()
        {
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Static;
            // BuildForm returns nothing and stores its controls in static fields, which the next
            // two lines read back.
            typeof(Program).GetMethod("BuildForm", hidden).Invoke(null, null);
            var form = (Form)typeof(Program).GetField("form", hidden).GetValue(null);
            var status = (Label)typeof(Program).GetField("status", hidden).GetValue(null);
            Label title = form.Controls.OfType<Label>().First();
            int changes = 0, revision = GlassLanguage.Revision;
            System.Action counter = () => changes++;
            GlassLanguage.Changed += counter;
            GlassTheme.PreviewMode = true;
            try
            {
                GlassLanguage.SetLanguage(false);
                // The second identical call must not raise Changed, because only one change is
                // counted before the switch back.
                GlassLanguage.SetLanguage(false);
                GlassTheme.Apply(form);
                Assert.Equal("Downloading the update", title.Text);
                Assert.Equal("Please wait...", status.Text);
                // Text assigned after Apply is translated when it is set, not only when Apply
                // runs.
                status.Text = "جاري تثبيت التحديث...";
                Assert.Equal("Installing the update...", status.Text);
                // Translate converts the known Arabic prefix and keeps the untranslated tail after
                // the line break.
                Assert.Equal("Downloading the update failed:\nNo route", GlassLanguage.Translate("فشل تحميل التحديث:\nNo route"));
                Assert.Equal(1, changes);

                GlassLanguage.SetLanguage(true);
                GlassTheme.Apply(form);
                Assert.Equal(2, changes);
                // Revision grows by one per real switch, so English then Arabic gives revision +
                // 2.
                Assert.Equal(revision + 2, GlassLanguage.Revision);
                Assert.Equal("⬇️ جاري تحميل التحديث", title.Text);
                Assert.Equal("جاري تثبيت التحديث...", status.Text);
                Assert.Equal("فشل تحميل التحديث:\nNo route", GlassLanguage.Translate("فشل تحميل التحديث:\nNo route"));
            }
            finally
            {
                // Arabic is restored and the counter unhooked, so that later tests see the default
                // static state.
                GlassLanguage.SetLanguage(true);
                GlassLanguage.Changed -= counter;
                form.Dispose();
            }
        }
    }
}
