/*
 * Drives MainForm through its menus and its private fields, which Field reads by reflection, with
 * no person present. The constructor registers User as the platform's handler for message boxes
 * and for open and save dialogs. Each box is then recorded in User.Said and answered with
 * User.Answer, and each dialog picks User.File. xUnit builds a new MainFormTests for each test, so
 * the constructor resets that shared static state every time, and Dispose turns off autodetection
 * on every form the test made. Parallel tests are disabled for the whole assembly because this
 * state, the Eto application and the cable port are shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CM2KComms;
using Eto;
using Eto.Forms;
using Xunit;
using swf = System.Windows.Forms;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CM2KProgrammer.Tests
{
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Holds every form made through NewForm, so Dispose can reach each one's comms.
        /// </summary>
        readonly List<MainForm> forms = new List<MainForm>();

        MainForm NewForm()
        {
            var form = new MainForm();
            forms.Add(form);
            return form;
        }

        // Each form's cable detection ends with its test, leaving the cable stand-in to CommsTests.
        public void Dispose()
        {
            foreach (var form in forms) Field<CM2KComms.CM2KComms>(form, "comms").Autodetect = false;
        }

        // One Eto application per process, on the platform that Program starts.
        internal static readonly Application App = Application.Instance ?? new Application(Eto.Platforms.WinForms);

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null and the
        /// call fail with a NullReferenceException, and a wrong T fails the cast.
        /// </summary>
        internal static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        /// <summary>
        /// The Device menu is item 1 of the menu bar, with RDR-2000, RDR-2100 and KRA-405B in that
        /// order. File is item 0, with New, Open and Save.
        /// </summary>
        static RadioMenuItem DeviceItem(MainForm form, int index) =>
            (RadioMenuItem)((ButtonMenuItem)form.Menu.Items[1]).Items[index];

        static MenuItem FileItem(MainForm form, int index) => ((ButtonMenuItem)form.Menu.Items[0]).Items[index];

        // The program's boxes and file dialogs are answered by User instead of a person.
        public MainFormTests()
        {
            Eto.Platform.Instance.Add<MessageBox.IHandler>(() => new User());
            Eto.Platform.Instance.Add<OpenFileDialog.IHandler>(() => new User());
            Eto.Platform.Instance.Add<SaveFileDialog.IHandler>(() => new User());
            // Said and Answer are static, so they are reset here for each test.
            User.Said.Clear();
            User.Answer = DialogResult.Ok;
        }

        [Fact]
        public void StartBuildsTheMainWindowWithItsMenusAndToolbar()
        {
            var form = NewForm();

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
            // The three module tools stay disabled while no cable is detected, matching the title.
            Assert.Equal(new[] { true, true, true, false, false, false }, tools.Select(t => t.Enabled));
            Assert.All(tools, t => Assert.NotNull(t.Image));
        }

        [Fact]
        public void ChoosingADeviceBuildsItsPanelsWithItsDefaults()
        {
            var form = NewForm();
            // Clicking a device item builds that device's panels with SetDefaults values and
            // leaves dataChanged false, since nothing has been edited yet.
            DeviceItem(form, 1).PerformClick();

            var config = Field<CM2000>(form, "activeConfiguration");
            Assert.Equal(Device.RDR2100, config.Device);
            Assert.True(DeviceItem(form, 1).Checked);
            Assert.False(DeviceItem(form, 0).Checked);
            Assert.Equal(2, Field<GroupStack>(form, "gyroSource").Selected.Position);
            Assert.Equal("120 Degrees", Field<GroupStack>(form, "antSweep").Selected.Text);
            Assert.Equal(50, Field<Adjuster>(form, "refGain").Value);
            Assert.Equal(0, Field<Adjuster>(form, "rollNull").Value);
            Assert.False(Field<bool>(form, "dataChanged"));

            DeviceItem(form, 0).PerformClick();
            Assert.Equal(Device.RDR2000, Field<CM2000>(form, "activeConfiguration").Device);
            // Switching to RDR2000 rebuilds the sweep group with two options, matching CM2000
            // turning a 120-degree sweep into 100 on that device.
            Assert.Equal(new[] { "90 Degrees", "100 Degrees" }, Field<RadioButton[]>(Field<GroupStack>(form, "antSweep"), "m_buttons").Select(b => b.Text));
            Assert.False(DeviceItem(form, 1).Checked);
        }

        [Fact]
        public void EditsReachTheConfigurationThatSaveWrites()
        {
            var form = NewForm();
            DeviceItem(form, 2).PerformClick();

            Field<Slider>(Field<Adjuster>(form, "trip1"), "slider").Value = 321;
            Assert.True(Field<bool>(form, "dataChanged"));
            Assert.Contains("\r\n4 141\r\n", Field<CM2000>(form, "activeConfiguration").GetFile());

            form = NewForm();
            DeviceItem(form, 1).PerformClick();
            var top = Field<RadioButton[]>(Field<GroupStack>(form, "connPos"), "m_buttons")[0];
            ((swf.RadioButton)top.ControlObject).PerformClick();
            Assert.True(Field<bool>(form, "dataChanged"));
            var saved = new CM2000();
            saved.LoadFile(Field<CM2000>(form, "activeConfiguration").GetFile());
            Assert.Equal(ConnectorPosition.Top, saved.RDR_ConnectorPosition);
        }

        [Fact]
        public void SaveOpenAndNewGoThroughTheirCommands()
        {
            var form = NewForm();
            // Path.GetTempFileName creates an empty file, and every Save and Open dialog in this
            // test then picks it.
            User.File = Path.GetTempFileName();
            // Saving the untouched starting configuration still writes a full 256-line file.
            FileItem(form, 2).PerformClick();
            Assert.Equal(256, File.ReadAllLines(User.File).Length);

            DeviceItem(form, 2).PerformClick();
            var trip1 = Field<Adjuster>(form, "trip1");
            Field<Slider>(trip1, "slider").Value = 321;
            FileItem(form, 2).PerformClick();
            // Save clears dataChanged, so the New and Open that follow ask nothing, which the
            // empty User.Said confirms below.
            Assert.False(Field<bool>(form, "dataChanged"));
            FileItem(form, 0).PerformClick();
            Assert.Equal(200, Field<Adjuster>(form, "trip1").Value);
            FileItem(form, 1).PerformClick();
            Assert.Equal(321, Field<Adjuster>(form, "trip1").Value);
            Assert.Empty(User.Said);

            File.WriteAllText(User.File, "not a configuration");
            FileItem(form, 1).PerformClick();
            // An Open that fails shows the load error in a message box and keeps the current
            // configuration, still at 321.
            Assert.Equal(new[] { "Chip 1 or Chip 2 has an invalid length" }, User.Said);
            Assert.Equal(321, Field<CM2000>(form, "activeConfiguration").KRA_TripPoint1);
            File.Delete(User.File);
        }

        [Fact]
        public void UnsavedChangesAreAskedAboutOnce()
        {
            var form = NewForm();
            DeviceItem(form, 2).PerformClick();
            Field<Slider>(Field<Adjuster>(form, "trip2"), "slider").Value = 1000;

            User.Answer = DialogResult.Cancel;
            // Cancelling the abandon question keeps KRA-405B with its edit, and the radio marks go
            // back to KRA-405B after the click on RDR-2000.
            DeviceItem(form, 0).PerformClick();
            Assert.Equal(Device.KRA405B, Field<CM2000>(form, "activeConfiguration").Device);
            Assert.True(DeviceItem(form, 2).Checked);
            Assert.False(DeviceItem(form, 0).Checked);
            Assert.Equal(1000, Field<CM2000>(form, "activeConfiguration").KRA_TripPoint2);

            User.Answer = DialogResult.Ok;
            FileItem(form, 0).PerformClick();
            Assert.Equal(500, Field<CM2000>(form, "activeConfiguration").KRA_TripPoint2);
            // New answered with Ok asks once and reloads the defaults, putting trip point 2 back
            // to 500. The device change after it asks nothing, so Said ends with two questions.
            DeviceItem(form, 0).PerformClick();
            Assert.Equal(Device.RDR2000, Field<CM2000>(form, "activeConfiguration").Device);
            Assert.Equal(new[] { "Changes made to configuration, abandon?", "Changes made to configuration, abandon?" }, User.Said);
        }

        [Fact]
        public void DataThatFailsTheChecksIsNotTaken()
        {
            var form = NewForm();
            DeviceItem(form, 2).PerformClick();
            var before = Field<CM2000>(form, "activeConfiguration");

            // Called by reflection with text that fails the file checks. The error arrives wrapped
            // in a TargetInvocationException, and the form keeps the same configuration object and
            // the same device mark.
            var newDevice = typeof(MainForm).GetMethod("newDevice", BindingFlags.NonPublic | BindingFlags.Instance);
            var error = Assert.Throws<TargetInvocationException>(() => newDevice.Invoke(form, new object[] { Device.RDR2000, null, "not a configuration" }));
            Assert.Equal("Chip 1 or Chip 2 has an invalid length", error.InnerException.Message);
            Assert.Same(before, Field<CM2000>(form, "activeConfiguration"));
            Assert.True(DeviceItem(form, 2).Checked);
        }
    }

    /// <summary>
    /// Takes the user's place at the program's message boxes and file dialogs: it keeps what each
    /// box said and answers with Answer, and each dialog picks File.
    /// </summary>
    class User : WidgetHandler<Widget>, MessageBox.IHandler, OpenFileDialog.IHandler, SaveFileDialog.IHandler
    {
        /// <summary>
        /// These are static because the platform makes a new User for each box or dialog, and the
        /// tests read and set them without an instance.
        /// </summary>
        public static readonly List<string> Said = new List<string>();
        public static DialogResult Answer;
        public static string File;

        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxType Type { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxDefaultButton DefaultButton { get; set; }

        /// <summary>
        /// A message box records its text before answering, so a test can check both what was asked
        /// and how often.
        /// </summary>
        public DialogResult ShowDialog(Control parent)
        {
            Said.Add(Text);
            return Answer;
        }

        /// <summary>
        /// The chosen name is always File, and any name the program sets is ignored.
        /// </summary>
        public string FileName { get { return File; } set { } }
        public IEnumerable<string> Filenames => new[] { File };
        public bool MultiSelect { get; set; }
        public int CurrentFilterIndex { get; set; }
        public bool CheckFileExists { get; set; }
        public string Title { get; set; }
        public Uri Directory { get; set; }
        public void InsertFilter(int index, FileFilter filter) { }
        public void RemoveFilter(int index) { }
        public void ClearFilters() { }
        /// <summary>
        /// File dialogs always report Ok, unlike message boxes, which return Answer.
        /// </summary>
        public DialogResult ShowDialog(Window parent) => DialogResult.Ok;
    }
}
