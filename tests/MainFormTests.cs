using System.Linq;
using Eto.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CM2KProgrammer.Tests
{
    public class MainFormTests
    {
        // One Eto application per process, on the platform that Program starts.
        static readonly Application App = Application.Instance ?? new Application(Eto.Platforms.WinForms);

        [Fact]
        public void StartBuildsTheMainWindowWithItsMenusAndToolbar()
        {
            var form = new MainForm();

            Assert.Equal("CM-2000 Programmer v1.5 - No cable detected", form.Title);
            var menus = form.Menu.Items.Cast<ButtonMenuItem>().ToList();
            Assert.Equal(new[] { "&File", "&Device", "&Module" }, menus.Take(3).Select(m => m.Text));
            Assert.Equal(new[] { "&New", "&Open", "&Save" }, menus[0].Items.Select(i => i.Text));
            Assert.Equal(new[] { "&RDR-2000", "RDR-&2100", "&KRA-405B" }, menus[1].Items.Select(i => i.Text));
            Assert.All(menus[1].Items, i => Assert.IsType<RadioMenuItem>(i));
            Assert.Equal(new[] { "&Read Module", "&Write Module", "&Test Module" }, menus[2].Items.Select(i => i.Text));
            Assert.Equal("Quit", form.Menu.QuitItem.Text);
            Assert.Equal(Keys.Control | Keys.Q, form.Menu.QuitItem.Shortcut);
            Assert.Equal("About...", form.Menu.AboutItem.Text);

            var tools = form.ToolBar.Items.ToList();
            Assert.Equal(new[] { "New", "Open", "Save", "Read Module", "Write Module", "Test Module" }, tools.Select(t => t.Text));
            Assert.Equal(new[] { true, true, true, false, false, false }, tools.Select(t => t.Enabled));
            Assert.All(tools, t => Assert.NotNull(t.Image));
        }
    }
}
