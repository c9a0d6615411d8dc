// Stand-in for the Eto.Forms platform on Mono's Windows Forms: message boxes and the about box.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class MessageBoxHandler : WidgetHandler<Widget>, MessageBox.IHandler
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxType Type { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxDefaultButton DefaultButton { get; set; }

        public DialogResult ShowDialog(Control parent)
        {
            var buttons = Buttons == MessageBoxButtons.OKCancel ? swf.MessageBoxButtons.OKCancel
                : Buttons == MessageBoxButtons.YesNo ? swf.MessageBoxButtons.YesNo
                : Buttons == MessageBoxButtons.YesNoCancel ? swf.MessageBoxButtons.YesNoCancel
                : swf.MessageBoxButtons.OK;
            var icon = Type == MessageBoxType.Error ? swf.MessageBoxIcon.Error
                : Type == MessageBoxType.Warning ? swf.MessageBoxIcon.Warning
                : Type == MessageBoxType.Question ? swf.MessageBoxIcon.Question
                : swf.MessageBoxIcon.Information;
            // Default picks the first button; Cancel and No stand second, or third after Yes and No.
            var defaultButton = DefaultButton == MessageBoxDefaultButton.Cancel
                ? (Buttons == MessageBoxButtons.YesNoCancel ? swf.MessageBoxDefaultButton.Button3 : swf.MessageBoxDefaultButton.Button2)
                : DefaultButton == MessageBoxDefaultButton.No ? swf.MessageBoxDefaultButton.Button2
                : swf.MessageBoxDefaultButton.Button1;
            var result = swf.MessageBox.Show(Platform.Native(parent), Text ?? "", Caption ?? "", buttons, icon, defaultButton);
            switch (result)
            {
                case swf.DialogResult.OK: return DialogResult.Ok;
                case swf.DialogResult.Yes: return DialogResult.Yes;
                case swf.DialogResult.No: return DialogResult.No;
                default: return DialogResult.Cancel;
            }
        }
    }

    /// <summary>
    /// Shows the program's name, version, description and copyright in a message box.
    /// </summary>
    public class AboutDialogHandler : WidgetHandler<object, AboutDialog, Widget.ICallback>, AboutDialog.IHandler
    {
        public string Copyright { get; set; }
        /// <summary>
        /// Designers, developers, documenters, license, logo and website are stored but never
        /// shown, while Eto's about dialog displays them.
        /// </summary>
        public string[] Designers { get; set; }
        public string[] Developers { get; set; }
        public string[] Documenters { get; set; }
        public string License { get; set; }
        public Image Logo { get; set; }
        public string ProgramDescription { get; set; }
        public string ProgramName { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public Uri Website { get; set; }
        public string WebsiteLabel { get; set; }

        public DialogResult ShowDialog(Window parent)
        {
            var text = string.Join(Environment.NewLine, ProgramName + " " + Version, ProgramDescription, Copyright).Trim();
            swf.MessageBox.Show(Platform.Native(parent), text, Title ?? ProgramName);
            return DialogResult.Ok;
        }
    }
}

namespace Eto.WinForms
{
    public abstract class FileDialogHandler<TControl, TWidget> : WidgetHandler<TControl, TWidget, Widget.ICallback>
        where TControl : swf.FileDialog
        where TWidget : FileDialog
    {
        readonly List<FileFilter> filters = new List<FileFilter>();

        public void InsertFilter(int index, FileFilter filter)
        {
            filters.Insert(index, filter);
            UpdateFilters();
        }

        public void RemoveFilter(int index)
        {
            filters.RemoveAt(index);
            UpdateFilters();
        }

        public void ClearFilters()
        {
            filters.Clear();
            UpdateFilters();
        }

        // For example "CM-2000|*.rdr".
        void UpdateFilters() => Control.Filter = string.Join("|", filters.Select(f => f.Name + "|" + string.Join(";", f.Extensions.Select(e => "*" + e))));

        public string FileName { get { return Control.FileName; } set { Control.FileName = value; } }
        public int CurrentFilterIndex { get { return Control.FilterIndex - 1; } set { Control.FilterIndex = value + 1; } }
        public bool CheckFileExists { get { return Control.CheckFileExists; } set { Control.CheckFileExists = value; } }
        public string Title { get { return Control.Title; } set { Control.Title = value; } }
        public Uri Directory { get { return new Uri(Control.InitialDirectory); } set { Control.InitialDirectory = value.LocalPath; } }

        public DialogResult ShowDialog(Window parent) =>
            Control.ShowDialog(Platform.Native(parent)) == swf.DialogResult.OK ? DialogResult.Ok : DialogResult.Cancel;
    }

    public class OpenFileDialogHandler : FileDialogHandler<swf.OpenFileDialog, OpenFileDialog>, OpenFileDialog.IHandler
    {
        protected override swf.OpenFileDialog CreateControl() => new swf.OpenFileDialog();

        public bool MultiSelect { get { return Control.Multiselect; } set { Control.Multiselect = value; } }
        public IEnumerable<string> Filenames => Control.FileNames;
    }

    public class SaveFileDialogHandler : FileDialogHandler<swf.SaveFileDialog, SaveFileDialog>, SaveFileDialog.IHandler
    {
        protected override swf.SaveFileDialog CreateControl() => new swf.SaveFileDialog();
    }
}
