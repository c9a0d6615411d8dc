/*
 * Edits one CM-2000 configuration for an RDR-2000, RDR-2100 or KRA-405B. A configuration can start
 * from defaults, be opened from or saved to a .rdr text file, be read from or written to a module,
 * and the module can be erase-tested. The configuration object is the model: UpdateDevice builds a
 * fresh set of option groups and adjusters in a device-specific layout, UpdateFields copies the
 * model into them, and UpdateModel copies them back on every change and before saving or writing.
 * The dataChanged flag is set by control changes and cleared after loading, saving or starting
 * anew, so ValidateAbandon can ask before edits are replaced. Cable and module events from the
 * comms object reach the UI through Application.Instance.Invoke and drive the window title and the
 * Read, Write and Test toolbar buttons.
 */
using System;
using CM2KComms;
using Eto.Drawing;
using Eto.Forms;

namespace CM2KProgrammer
{
    /// <summary>
    /// Main window. It holds the active configuration, which newDevice replaces on each load or
    /// device choice, and one comms object for its whole life.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Prefix for every window title; each comms handler appends the current status to it.
        /// </summary>
        string Version = "CM-2000 Programmer v1.5 ";
        /// <summary>
        /// The model being edited. Loads build a separate CM2000 and swap it in only after it has
        /// loaded without throwing.
        /// </summary>
        CM2KComms.CM2000 activeConfiguration;
        CM2KComms.CM2KComms comms;
        /// <summary>
        /// Folder of the last file chosen in either dialog. While it is empty, both dialogs open in
        /// My Documents.
        /// </summary>
        string LastDirectory = string.Empty;
        /// <summary>
        /// The three device choices share RDR2k as controller, so they act as one radio group.
        /// UpdateCheckbox and newDevice keep their check marks in line with the model.
        /// </summary>
        RadioCommand RDR2k;
        RadioCommand RDR2k1;
        RadioCommand KRA;
        /// <summary>
        /// Set by any control change. Cleared after a load, a save, a new file or a device switch;
        /// ValidateAbandon reads it.
        /// </summary>
        Boolean dataChanged;

        /// <summary>
        /// The Module menu and the toolbar use these same command objects.
        /// </summary>
        Command Read;
        Command Write;
        Command Test;


        /// <summary>
        /// The Read, Write and Test buttons start disabled. They are enabled only when the comms
        /// object reports a module, and disabled again when the cable is lost.
        /// </summary>
        ButtonToolItem NewButton;
        ButtonToolItem OpenButton;
        ButtonToolItem SaveButton;
        ButtonToolItem ReadButton;
        ButtonToolItem WriteButton;
        ButtonToolItem TestButton;


        // RDR sections
        GroupStack gyroSource, gyroType, gyroComp, antSweep, connPos, scanLimit, altSource, wxGain, mapGain, strutSwitchOverride, autoTilt, autoStepScan, sectorScan, targetAlert, automaticRangeLimiting;
        /// <summary>
        /// Rebuilt together with the option groups by UpdateDevice. All of them stay null until a
        /// device is first chosen or loaded.
        /// </summary>
        Adjuster refGain, pitchGain, rollGain, analogPitchOffset, analogRollOffset, digitalPitchOffset, digitalRollOffset, rollNull, pitchNull;

        // KRA
        Adjuster zeroFeetOffset, trip1, trip2, trip3;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets up the start screen: the toolbar, the File, Device and Module menus, and three
        /// buttons that run the same radio commands as the Device menu, so every way of picking a
        /// device goes through UpdateCheckbox. Comms autodetection is switched on here, and its
        /// events update the title and the module buttons.
        /// </summary>
        void InitializeComponent()
        { 
            Title = Version + "- No cable detected";
            ClientSize = new Size(650, 600);
            Padding = 10;

            activeConfiguration = new CM2000();

            comms = new CM2KComms.CM2KComms();
            comms.Autodetect = true;

            comms.onFoundCable += Comms_onFoundCable;
            comms.onFoundModule += Comms_onFoundModule;
            comms.onTestPort += Comms_onTestPort;
            comms.onLostCable += Comms_onLostCable;

            // create commands
            var Newfile = new Command { MenuText = "&New", ToolBarText = "New" };
            var Openfile = new Command { MenuText = "&Open", ToolBarText = "Open" };
            var Savefile = new Command { MenuText = "&Save", ToolBarText = "Save" };

            Read = new Command { MenuText = "&Read Module", ToolBarText = "Read Module", ToolTip = "Read from the CM-2000" };
            Write = new Command { MenuText = "&Write Module", ToolBarText = "Write Module", ToolTip = "Write to the CM-2000" };
            Test = new Command { MenuText = "&Test Module", ToolBarText = "Test Module" , ToolTip = "Test the CM-2000"};

            NewButton = new ButtonToolItem(Newfile) { Image = new Bitmap(Resources.icons8_add_file_100) };
            OpenButton = new ButtonToolItem(Openfile) { Image = new Bitmap(Resources.icons8_file_100) };
            SaveButton = new ButtonToolItem(Savefile) { Image = new Bitmap(Resources.icons8_save_100) };
            ReadButton = new ButtonToolItem(Read) { Image = new Bitmap(Resources.icons8_upload_100), Enabled = false };
            WriteButton = new ButtonToolItem(Write) { Image = new Bitmap(Resources.icons8_download_100), Enabled = false };
            TestButton = new ButtonToolItem(Test) { Image = new Bitmap(Resources.icons8_test_tube_100), Enabled = false };

            Newfile.Executed += Newfile_Executed;
            Openfile.Executed += Open_Executed;
            Savefile.Executed += Save_Executed;
            Read.Executed += Read_Executed;
            Write.Executed += Write_Executed;
            Test.Executed += Test_Executed;

            RDR2k = new RadioCommand { MenuText = "&RDR-2000", ToolBarText = "RDR-2000" };
            RDR2k.Executed += (sender, e) => { UpdateCheckbox(Device.RDR2000); };

            RDR2k1 = new RadioCommand { MenuText = "RDR-&2100", ToolBarText = "RDR-2100", Controller = RDR2k };
            RDR2k1.Executed += (sender, e) => { UpdateCheckbox(Device.RDR2100); };

            KRA = new RadioCommand { MenuText = "&KRA-405B", ToolBarText = "KRA-405B", Controller = RDR2k };
            KRA.Executed += (sender, e) => { UpdateCheckbox(Device.KRA405B); };


            // create quit command
            var quitCommand = new Command { MenuText = "Quit", Shortcut = Application.Instance.CommonModifier | Keys.Q };
            quitCommand.Executed += (sender, e) => Application.Instance.Quit();

            // create about command
            var aboutCommand = new Command { MenuText = "About..." };
            aboutCommand.Executed += (sender, e) =>
                new AboutDialog().ShowDialog(this)
                ;

            // create menu
            Menu = new MenuBar
            {
                Items =
                {
                    new ButtonMenuItem{Text = "&File", Items = { Newfile, Openfile, Savefile}},
                    new ButtonMenuItem{Text = "&Device", Items = { RDR2k, RDR2k1, KRA }},
                    new ButtonMenuItem{Text = "&Module", Items = { Read, Write, Test }},
                },
                QuitItem = quitCommand,
                AboutItem = aboutCommand
            };

            // create toolbar			
            ToolBar = new ToolBar { Items = { NewButton, OpenButton, SaveButton, ReadButton, WriteButton, TestButton }, TextAlign = ToolBarTextAlign.Right };

            Content = new StackLayout
            {
                Items =
                {
                    new Label { Text = "No device selected. Click a button below, use the module menu, read a module or open a file."},
                    new Divider{ Width = 1, Height=20},
                    new StackLayout {Orientation = Orientation.Horizontal, Items = {
                        new Button { Text = "RDR-2000", Command = RDR2k, Width=120},
                        new Divider{ Width = 20, Height=0},
                        new Button { Text = "RDR-2100", Command = RDR2k1, Width=120 },
                        new Divider{ Width = 20, Height=0},
                        new Button { Text = "KRA-405B", Command = KRA, Width=120 },
                    }}
                },
                Orientation = Orientation.Vertical
            };
        }

        /// <summary>
        /// Copies the current control values into the model first, so the file holds what is on
        /// screen. dataChanged is cleared only after the dialog is confirmed and the text is
        /// written.
        /// </summary>
        private void Save_Executed(object sender, EventArgs e)
        {
            UpdateModel();

            var dialog = new SaveFileDialog();
            dialog.Filters.Add(new FileFilter("CM-2000", ".rdr"));
            if (string.IsNullOrEmpty(LastDirectory))
            {
                dialog.Directory = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            }
            else
            {
                dialog.Directory = new Uri(LastDirectory);
            }
            dialog.Title = "Save CM-2000 Configuration";
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                // Remembered for both dialogs the next time either one opens.
                LastDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
                var serialized = this.activeConfiguration.GetFile();
                System.IO.File.WriteAllText(dialog.FileName, serialized);
                dataChanged = false;
            }
        }

        /// <summary>
        /// Asks before discarding unsaved edits, then loads the chosen file through newDevice. The
        /// Device.RDR2000 argument is not used when file text is passed; the device comes from the
        /// loaded configuration.
        /// </summary>
        private void Open_Executed(object sender, EventArgs e)
        {
            if (!ValidateAbandon())
            {
                return;
            }

            var dialog = new OpenFileDialog();
            dialog.Filters.Add(new FileFilter("CM-2000", ".rdr"));
            if (string.IsNullOrEmpty(LastDirectory))
            {
                dialog.Directory = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            }
            else
            {
                dialog.Directory = new Uri(LastDirectory);
            }
            dialog.Title = "Open CM-2000 Configuration";
            if (dialog.ShowDialog(this) == DialogResult.Ok)
            {
                if (System.IO.File.Exists(dialog.FileName))
                {
                    LastDirectory = System.IO.Path.GetDirectoryName(dialog.FileName);
                    // Both a read failure and a LoadFile failure inside newDevice land here.
                    // Because newDevice loads into a separate object, the current configuration
                    // and screen stay as they were.
                    try
                    {
                        var serialized = System.IO.File.ReadAllText(dialog.FileName);

                        newDevice(Device.RDR2000, filedata: serialized);
                    }
                    catch (Exception err)
                    {
                        MessageBox.Show(err.Message, "Error opening file", MessageBoxType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the current model object to defaults in place, then rebuilds the controls for its
        /// device and fills them.
        /// </summary>
        private void Newfile_Executed(object sender, EventArgs e)
        {
            if (!ValidateAbandon())
            {
                return;
            }

            activeConfiguration.SetDefaults();
            this.UpdateDevice();
            this.UpdateFields();
            // Cleared after the fields are filled, so the fresh defaults count as unedited.
            dataChanged = false;
        }

        /// <summary>
        /// The confirmation defaults to Cancel because the test erases the module. A thrown error
        /// is shown and the success message is skipped.
        /// </summary>
        private void Test_Executed(object sender, EventArgs e)
        {
            if (MessageBox.Show("Testing will erase module. Confirm?", MessageBoxButtons.OKCancel, MessageBoxType.Warning, MessageBoxDefaultButton.Cancel) == DialogResult.Cancel)
            {
                return;
            }
            try
            {
                comms.TestModule();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Error in module test:", MessageBoxType.Error);
                return ;
            }
            MessageBox.Show("Module tested correctly.", MessageBoxType.Information);
        }

        /// <summary>
        /// UpdateModel runs first so the bytes come from the controls as they are now. The buffer
        /// is sent with DownloadBuffer before WriteModule is called; a throw from either step is
        /// reported and ends the method.
        /// </summary>
        private void Write_Executed(object sender, EventArgs e)
        {
            UpdateModel();
            var data = activeConfiguration.GetBytes();
            try
            {
                comms.DownloadBuffer(data);
                comms.WriteModule();
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Error writing module", MessageBoxType.Error);
                return;
            }
            MessageBox.Show("Module written and validated", MessageBoxType.Information);
        }

        /// <summary>
        /// Checks for unsaved edits, then the cable, then the module, so the user learns which link
        /// is missing. The bytes read are loaded through newDevice, which takes the device from the
        /// data rather than from the argument.
        /// </summary>
        private void Read_Executed(object sender, EventArgs e)
        {
            if (!ValidateAbandon())
            {
                return;
            }

            if (!comms.CableOnline)
            {
                MessageBox.Show("No cable detected");
                return;
            }

            if (!comms.ModuleConnected)
            {
                MessageBox.Show("No module detected");
                return;
            }

            try
            {
                var data = comms.ReadModule();
                this.newDevice(Device.RDR2000, data);
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "Error reading module", MessageBoxType.Error);
            }
        }

        /// <summary>
        /// The comms object reports each port it probes, and the port name is shown in the title.
        /// Invoke runs the title change on the UI thread.
        /// </summary>
        private void Comms_onTestPort(object sender, string e)
        {
            Application.Instance.Invoke(() =>
            {
                Title = Version + "- Checking port " + e;
            });
        }

        /// <summary>
        /// This is the only handler that enables the module buttons.
        /// </summary>
        private void Comms_onFoundModule(object sender, EventArgs e)
        {
            Application.Instance.Invoke(() =>
            {
                Title = Version + "- Module detected";
                ReadButton.Enabled = true;
                WriteButton.Enabled = true;
                TestButton.Enabled = true;
            });
        }

        private void Comms_onFoundCable(object sender, string e)
        {
            Application.Instance.Invoke(() =>
            {
                Title = Version + "- Cable detected";
            });
        }

        /// <summary>
        /// Disables the module buttons again and returns the title to the start text.
        /// </summary>
        private void Comms_onLostCable(object sender, EventArgs e)
        {
            Application.Instance.Invoke(() =>
            {
                Title = Version + "- No cable detected";
                ReadButton.Enabled = false;
                WriteButton.Enabled = false;
                TestButton.Enabled = false;
            });
        }

        /// <summary>
        /// Copies every control back into the model. Multi-choice groups give a position index that
        /// is cast straight to the enum, so the label order in UpdateDevice must match the enum
        /// numbering; picking "Analog" in Gyro Source (index 2) stores (GyroSource)2. For
        /// two-choice groups, position 0 means false and any other position means true.
        /// </summary>
        private void UpdateModel()
        {
            // Before a device is chosen there are no panels to copy from.
            if (refGain == null)
            {
                return;
            }
            // Any device other than the two radars falls through to the KRA branch.
            if (activeConfiguration.Device == Device.RDR2000 || activeConfiguration.Device == Device.RDR2100)
            {
                activeConfiguration.RDR_GyroSource = (GyroSource)gyroSource.Selected.Position.Value;
                activeConfiguration.RDR_AnalogGyroType = (AnalogGyroType)gyroType.Selected.Position.Value;
                activeConfiguration.RDR_GyroCompensation = gyroComp.Selected.Position.Value != 0;
                activeConfiguration.RDR_AntennaSweep = (RDR_AntennaSweep)antSweep.Selected.Position.Value;
                activeConfiguration.RDR_ConnectorPosition = (ConnectorPosition)connPos.Selected.Position.Value;
                activeConfiguration.RDR_MechanicalScanLimit = (MechanicalScanLimit)scanLimit.Selected.Position.Value;
                activeConfiguration.RDR_AltitudeSource = (AltitudeSource)altSource.Selected.Position.Value;
                activeConfiguration.RDR_WxGain = wxGain.Selected.Position != 0;
                activeConfiguration.RDR_MapGain = mapGain.Selected.Position != 0;
                activeConfiguration.RDR_StrutSwitchOverride = strutSwitchOverride.Selected.Position != 0;
                activeConfiguration.RDR_AutoTilt = autoTilt.Selected.Position != 0;
                activeConfiguration.RDR_AutoStepScan = autoStepScan.Selected.Position != 0;
                activeConfiguration.RDR_SectorScan = sectorScan.Selected.Position != 0;
                activeConfiguration.RDR_TargetAlert = targetAlert.Selected.Position != 0;
                activeConfiguration.RDR_AutomaticRangeLimiting = automaticRangeLimiting.Selected.Position != 0;

                activeConfiguration.RDR_RefGain = refGain.Value;
                activeConfiguration.RDR_PitchGain = pitchGain.Value;
                activeConfiguration.RDR_RollGain = rollGain.Value;
                activeConfiguration.RDR_AnalogPitchOffset = analogPitchOffset.Value;
                activeConfiguration.RDR_AnalogRollOffset = analogRollOffset.Value;
                activeConfiguration.RDR_DigitalPitchOffset = digitalPitchOffset.Value;
                activeConfiguration.RDR_DigitalRollOffset = digitalRollOffset.Value;
                activeConfiguration.RDR_RollNull = rollNull.Value;
                activeConfiguration.RDR_PitchNull = pitchNull.Value;
            }
            else
            {
                // The adjuster values are doubles, and the cast drops any fraction. The ranges set
                // in UpdateDevice top out at 2500, which fits in a ushort.
                activeConfiguration.KRA_ZeroFeetOffset = (ushort)zeroFeetOffset.Value;
                activeConfiguration.KRA_TripPoint1 = (ushort)trip1.Value;
                activeConfiguration.KRA_TripPoint2 = (ushort)trip2.Value;
                activeConfiguration.KRA_TripPoint3 = (ushort)trip3.Value;
            }
        }

        /// <summary>
        /// With bytes or file text, loads them into a new configuration, marks the matching device
        /// command, and rebuilds and fills the screen; bytes win if both are given. Without data it
        /// only makes a default configuration of the given type and leaves rebuilding the screen to
        /// the caller, as UpdateCheckbox does. Either way the result counts as unedited.
        /// </summary>
        private void newDevice(Device type, byte[] data = null, string filedata=null)
        {
            if (data != null || filedata != null)
            {
                // Data that fails the checks throws before it replaces the configuration.
                var loaded = new CM2000();
                if (data != null)
                {
                    loaded.LoadBytes(data);
                }
                else
                {
                    loaded.LoadFile(filedata);
                }
                this.activeConfiguration = loaded;
                
                // Shows the loaded device in the radio group. A device that matches none of the
                // cases leaves the marks as they were.
                switch (this.activeConfiguration.Device)
                {
                    case Device.RDR2000:
                        RDR2k.Checked = true;
                        break;

                    case Device.RDR2100:
                        RDR2k1.Checked = true;
                        break;

                    case Device.KRA405B:
                        KRA.Checked = true;
                        break;
                }

                // The controls must be rebuilt for the new device before UpdateFields fills them,
                // because the layout and the antenna sweep choices differ per device.
                this.UpdateDevice();
                this.UpdateFields();
            }
            else
            {
                this.activeConfiguration = new CM2000();
                this.activeConfiguration.Device = type;
                this.activeConfiguration.SetDefaults();
            }
            
            dataChanged = false;
            
        }

        /// <summary>
        /// Inverse of UpdateModel: enums become their integer position, and booleans become 1 or 0.
        /// It writes to controls made by UpdateDevice, so UpdateDevice must have run at least once
        /// before it.
        /// </summary>
        private void UpdateFields()
        {
            if (this.activeConfiguration.Device == Device.RDR2000 || this.activeConfiguration.Device == Device.RDR2100)
            {
                gyroSource.Selected = new RadioPosition { Position = (int)this.activeConfiguration.RDR_GyroSource };
                gyroType.Selected = new RadioPosition { Position = (int)this.activeConfiguration.RDR_AnalogGyroType };
                gyroComp.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_GyroCompensation ? 1 : 0 };
                antSweep.Selected = new RadioPosition { Position = (int)this.activeConfiguration.RDR_AntennaSweep };
                connPos.Selected = new RadioPosition { Position = (int)this.activeConfiguration.RDR_ConnectorPosition };
                scanLimit.Selected = new RadioPosition { Position = (int)this.activeConfiguration.RDR_MechanicalScanLimit };
                altSource.Selected = new RadioPosition { Position = (int)this.activeConfiguration.RDR_AltitudeSource };
                wxGain.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_WxGain ? 1 : 0 };
                mapGain.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_MapGain ? 1 : 0 };
                strutSwitchOverride.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_StrutSwitchOverride ? 1 : 0 };
                autoTilt.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_AutoTilt ? 1 : 0 };
                autoStepScan.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_AutoStepScan ? 1 : 0 };
                sectorScan.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_SectorScan ? 1 : 0 };
                targetAlert.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_TargetAlert ? 1 : 0 };
                automaticRangeLimiting.Selected = new RadioPosition { Position = this.activeConfiguration.RDR_AutomaticRangeLimiting ? 1 : 0 };

                refGain.Value = this.activeConfiguration.RDR_RefGain;
                pitchGain.Value = this.activeConfiguration.RDR_PitchGain;
                rollGain.Value = this.activeConfiguration.RDR_RollGain;
                analogPitchOffset.Value = this.activeConfiguration.RDR_AnalogPitchOffset;
                analogRollOffset.Value = this.activeConfiguration.RDR_AnalogRollOffset;
                digitalPitchOffset.Value = this.activeConfiguration.RDR_DigitalPitchOffset;
                digitalRollOffset.Value = this.activeConfiguration.RDR_DigitalRollOffset;
                rollNull.Value = this.activeConfiguration.RDR_RollNull;
                pitchNull.Value = this.activeConfiguration.RDR_PitchNull;
            }
            else
            {
                zeroFeetOffset.Value = this.activeConfiguration.KRA_ZeroFeetOffset;
                trip1.Value = this.activeConfiguration.KRA_TripPoint1;
                trip2.Value = this.activeConfiguration.KRA_TripPoint2;
                trip3.Value = this.activeConfiguration.KRA_TripPoint3;
            }

        }

        /// <summary>
        /// Each run builds a new set of every control for all three devices, so the fields read by
        /// UpdateModel and UpdateFields are never null and never left over from another device;
        /// only the layout decides which ones are shown. Each control's change event marks the data
        /// changed and pushes the values back into the model.
        /// </summary>
        private void UpdateDevice()
        {
            // Width of the dividers placed between controls in a row.
            int padding = 15;
            gyroSource = new GroupStack("Gyro Source", new string[] { "None", "ARINC-429", "Analog" }, 100, 140);
            gyroType = new GroupStack("Analog Gyro Type", new string[] { "Unknown", "< 26V", "26V", "115V" }, 100, 140);
            gyroComp = new GroupStack("Gyro Compensation", new string[] { "Do not compensate", "Compensate for droop" }, 140, 140);
            // The RDR-2100 gets a third sweep choice, 120 degrees, at index 2. The RDR-2000 list
            // stops at 100 degrees.
            if (this.activeConfiguration.Device == Device.RDR2100)
            {
                antSweep = new GroupStack("Antenna Sweep", new string[] { "90 Degrees", "100 Degrees", "120 Degrees" }, 100, 140);
            }
            else
            {
                antSweep = new GroupStack("Antenna Sweep", new string[] { "90 Degrees", "100 Degrees" }, 100, 140);

            }
            connPos = new GroupStack("Connector Position", new string[] { "Top", "Bottom" }, 100, 120);
            scanLimit = new GroupStack("Mechanical Scan Limit", new string[] { "100 Degrees", "120 Degrees" }, 120, 140);
            altSource = new GroupStack("Altitude Source", new string[] { "None", "ARINC-429", "Gillham" }, 100, 120);
            wxGain = new GroupStack("Wx Gain Change", new string[] { "Change Ignored", "Change Accepted" }, 120, 140);
            mapGain = new GroupStack("Map Gain Change", new string[] { "Change Ignored", "Change Accepted" }, 120, 140);
            strutSwitchOverride = new GroupStack("Strut Switch Override", new string[] { "Override Disallowed", "Override Allowed" }, 120, 140);
            autoTilt = new GroupStack("Autotilt", new string[] { "Disabled", "Enabled" }, 100, 120);
            autoStepScan = new GroupStack("Auto Step Scan", new string[] { "Disabled", "Enabled" }, 100, 140);
            sectorScan = new GroupStack("Sector Scan", new string[] { "Disabled", "Enabled" }, 100, 140);
            targetAlert = new GroupStack("Target Alert", new string[] { "Disabled", "Enabled" }, 100, 140);
            automaticRangeLimiting = new GroupStack("Automatic Range Limiting", new string[] { "Disabled", "Enabled" }, 140, 160);

            refGain = new Adjuster("Reference Gain", "%", 0, 100, 0.1, 100);
            pitchGain = new Adjuster("Pitch Gain", "%", 0, 100, 0.1, 100);
            rollGain = new Adjuster("Roll Gain", "%", 0, 100, 0.1, 100);
            // The offsets cover -31.75 to 32 in quarter degrees, one step above the centers below:
            // 256 positions, from -127 to 128 quarters.
            analogPitchOffset = new Adjuster("Analog Pitch Offset", "°", -31.75, 32, 0.25, 120);
            analogRollOffset = new Adjuster("Analog Roll Offset", "°", -31.75, 32, 0.25, 120);
            digitalPitchOffset = new Adjuster("Digital Pitch Offset", "°", -31.75, 32, 0.25, 120);
            digitalRollOffset = new Adjuster("Digital Roll Offset", "°", -31.75, 32, 0.25, 120);
            // The centers are a signed byte of quarter degrees, so they span -32 to 31.75.
            rollNull = new Adjuster("Roll Center", "°", -32, 31.75, 0.25, 100);
            pitchNull = new Adjuster("Pitch Center", "°", -32, 31.75, 0.25, 100);



            // The zero-feet offset tops out at 1023 feet and the trip points at 2500 feet, in
            // whole-foot steps.
            zeroFeetOffset = new Adjuster("Zero feet Offset", "Ft", 0, 1023, 1, 120);
            trip1 = new Adjuster("Trip point 1", "Ft", 0, 2500, 1, 120);
            trip2 = new Adjuster("Trip point 2", "Ft", 0, 2500, 1, 120);
            trip3 = new Adjuster("Trip point 3", "Ft", 0, 2500, 1, 120);

            // Every control shares one pair of handlers. A new control that is not wired here
            // would not set dataChanged when it changes.
            refGain.OnValueChanged += Adjuster_OnValueChanged;
            pitchGain.OnValueChanged += Adjuster_OnValueChanged;
            rollGain.OnValueChanged += Adjuster_OnValueChanged;
            analogPitchOffset.OnValueChanged += Adjuster_OnValueChanged;
            analogRollOffset.OnValueChanged += Adjuster_OnValueChanged;
            digitalPitchOffset.OnValueChanged += Adjuster_OnValueChanged;
            digitalRollOffset.OnValueChanged += Adjuster_OnValueChanged;
            rollNull.OnValueChanged += Adjuster_OnValueChanged;
            pitchNull.OnValueChanged += Adjuster_OnValueChanged;

            zeroFeetOffset.OnValueChanged += Adjuster_OnValueChanged;
            trip1.OnValueChanged += Adjuster_OnValueChanged;
            trip2.OnValueChanged += Adjuster_OnValueChanged;
            trip3.OnValueChanged += Adjuster_OnValueChanged;

            gyroSource.OnSelectedChange += GroupStack_OnSelectedChange;
            gyroType.OnSelectedChange += GroupStack_OnSelectedChange;
            gyroComp.OnSelectedChange += GroupStack_OnSelectedChange;
            antSweep.OnSelectedChange += GroupStack_OnSelectedChange;
            connPos.OnSelectedChange += GroupStack_OnSelectedChange;
            scanLimit.OnSelectedChange += GroupStack_OnSelectedChange;
            altSource.OnSelectedChange += GroupStack_OnSelectedChange;
            wxGain.OnSelectedChange += GroupStack_OnSelectedChange;
            mapGain.OnSelectedChange += GroupStack_OnSelectedChange;
            strutSwitchOverride.OnSelectedChange += GroupStack_OnSelectedChange;
            autoTilt.OnSelectedChange += GroupStack_OnSelectedChange;
            autoStepScan.OnSelectedChange += GroupStack_OnSelectedChange;
            sectorScan.OnSelectedChange += GroupStack_OnSelectedChange;
            targetAlert.OnSelectedChange += GroupStack_OnSelectedChange;
            automaticRangeLimiting.OnSelectedChange += GroupStack_OnSelectedChange;


            // The RDR-2100 shows every radar option in six rows. The RDR-2000 leaves out altitude
            // source, scan limit, Wx gain, autotilt, auto step scan, sector scan and automatic
            // range limiting. Those hidden controls still exist and UpdateModel still copies them,
            // so the model keeps the values UpdateFields put in them.
            if(this.activeConfiguration.Device == Device.RDR2100)
            {
                //row1
                var Row1 = new StackLayout()
                {
                    Items =
                    {
                        // row1
                        gyroSource.Stack,
                        new Divider{ Width=padding, Height=100},
                        gyroType.Stack,
                        new Divider{ Width=padding, Height=100},
                        gyroComp.Stack,
                        new Divider{ Width=padding, Height=100},
                        altSource.Stack
                    },
                    Orientation = Orientation.Horizontal
                };

                //row2
                var Row2 = new StackLayout()
                {
                    Items =
                    {
                        scanLimit.Stack,
                        new Divider{ Width=padding, Height=80},
                        antSweep.Stack,
                        new Divider{ Width=padding, Height=80},
                        connPos.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                //row3
                var Row3 = new StackLayout()
                {
                    Items =
                    {

                        // row3
                        wxGain.Stack,
                        new Divider{ Width=padding, Height=80},
                        mapGain.Stack,
                        new Divider{ Width=padding, Height=80},
                        strutSwitchOverride.Stack,
                        new Divider{ Width=padding, Height=80},
                        autoTilt.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                //row4
                var Row4 = new StackLayout()
                {
                    Items =
                    {
                        autoStepScan.Stack,
                        new Divider{ Width=padding, Height=80},
                        sectorScan.Stack,
                        new Divider{ Width=padding, Height=80},
                        targetAlert.Stack,
                        new Divider{ Width=padding, Height=80},
                        automaticRangeLimiting.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                //row5
                var Row5 = new StackLayout()
                {
                    Items =
                    {
                        analogPitchOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        analogRollOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        pitchGain.Stack,
                        new Divider{ Width=padding, Height=80},
                        rollGain.Stack,
                        new Divider{ Width=padding, Height=80},
                        refGain.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                //row6
                var Row6 = new StackLayout()
                {
                    Items =
                    {

                        digitalPitchOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        digitalRollOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        pitchNull.Stack,
                        new Divider{ Width=padding, Height=80},
                        rollNull.Stack
                    },
                    Orientation = Orientation.Horizontal
                };

                // Replacing Content drops the start screen or the previous device's controls.
                Content = new StackLayout
                {
                    Items =
                    {
                    GroupStack.HeaderStack("Configuration", Row1, Row2),
                    GroupStack.HeaderStack("Features",  Row3, Row4),
                    GroupStack.HeaderStack("Calibration",  Row5, Row6)
                    },
                    Orientation = Orientation.Vertical
                };
            }
            else if (this.activeConfiguration.Device == Device.RDR2000)
            {
                //row1
                var Row1 = new StackLayout()
                {
                    Items =
                    {
                        // row1
                        gyroSource.Stack,
                        new Divider{ Width=padding, Height=100},
                        gyroType.Stack,
                        new Divider{ Width=padding, Height=100},
                        gyroComp.Stack
                    },
                    Orientation = Orientation.Horizontal
                };

                //row2
                var Row2 = new StackLayout()
                {
                    Items =
                    {
                        antSweep.Stack,
                        new Divider{ Width=padding, Height=80},
                        connPos.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                //row3
                var Row3 = new StackLayout()
                {
                    Items =
                    {

                        // row3
                        mapGain.Stack,
                        new Divider{ Width=padding, Height=80},
                        strutSwitchOverride.Stack,
                        new Divider{ Width=padding, Height=80},
                        targetAlert.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                //row4
                var Row4 = new StackLayout()
                {
                    Items =
                    {
                        analogPitchOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        analogRollOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        pitchGain.Stack,
                        new Divider{ Width=padding, Height=80},
                        rollGain.Stack,
                        new Divider{ Width=padding, Height=80},
                        refGain.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                //row5
                var Row5 = new StackLayout()
                {
                    Items =
                    {

                        digitalPitchOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        digitalRollOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        pitchNull.Stack,
                        new Divider{ Width=padding, Height=80},
                        rollNull.Stack
                    },
                    Orientation = Orientation.Horizontal
                };

                Content = new StackLayout
                {
                    Items =
                    {
                    GroupStack.HeaderStack("Configuration", Row1, Row2),
                    GroupStack.HeaderStack("Features",  Row3),
                    GroupStack.HeaderStack("Calibration",  Row4, Row5)
                    },
                    Orientation = Orientation.Vertical
                };
            }
            else if (this.activeConfiguration.Device == Device.KRA405B)
            {
                //row1
                var Row1 = new StackLayout()
                {
                    Items =
                    {
                        // row1
                        zeroFeetOffset.Stack,
                        new Divider{ Width=padding, Height=80},
                        trip1.Stack,
                        new Divider{ Width=padding, Height=80},
                        trip2.Stack,
                        new Divider{ Width=padding, Height=80},
                        trip3.Stack
                    },
                    Orientation = Orientation.Horizontal
                };
                // The KRA-405B layout shows only its four adjusters.
                Content = new StackLayout
                {
                    Items =
                    {
                    GroupStack.HeaderStack("Configuration", Row1),
                    },
                    Orientation = Orientation.Vertical
                };
            }
        }

        /// <summary>
        /// Any option change marks the configuration as edited and copies all controls back into
        /// the model at once.
        /// </summary>
        private void GroupStack_OnSelectedChange(object sender, RadioPosition e)
        {
            dataChanged = true;
            this.UpdateModel();
        }

        /// <summary>
        /// A slider move or a stepper click raises this; setting Values in UpdateFields does not.
        /// </summary>
        private void Adjuster_OnValueChanged(object sender, double e)
        {
            dataChanged = true;
            this.UpdateModel();
        }

        /// <summary>
        /// Returns true when there are no unsaved edits or the user accepts losing them. Cancel is
        /// the default choice in the prompt.
        /// </summary>
        private Boolean ValidateAbandon()
        {
            //Ensure we dont overwrite unwritten changes.
            if (dataChanged)
            {
                if (MessageBox.Show("Changes made to configuration, abandon?", MessageBoxButtons.OKCancel, MessageBoxType.Warning, MessageBoxDefaultButton.Cancel) == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs for every device pick from the menu or the buttons. If the user keeps unsaved
        /// edits, the marks are reset to the model's device, undoing the click. For example,
        /// editing an RDR-2000, clicking KRA-405B and choosing Cancel clears all three marks and
        /// checks RDR-2000 again. If the model holds none of the three devices, all marks stay
        /// unchecked.
        /// </summary>
        private void UpdateCheckbox(Device newSelection)
        {
            //Ensure we dont overwrite unwritten changes.
            if (!ValidateAbandon())
            {
                RDR2k.Checked = false;
                RDR2k1.Checked = false;
                KRA.Checked = false;
                
                switch (this.activeConfiguration.Device)
                {
                    default:
                        break;

                    case Device.RDR2000:
                        RDR2k.Checked = true;
                        break;

                    case Device.RDR2100:
                        RDR2k1.Checked = true;
                        break;

                    case Device.KRA405B:
                        KRA.Checked = true;
                        break;
                }

                return;
            }

            // On accept, a default configuration of the new type replaces the model. Since
            // newDevice does not rebuild the screen when no data is given, the controls are built
            // and filled here.
            newDevice(newSelection);
            switch (newSelection)
            {
                case Device.RDR2000:
                    RDR2k.Checked = true;
                    break;

                case Device.RDR2100:
                    RDR2k1.Checked = true;
                    break;

                case Device.KRA405B:
                    KRA.Checked = true;
                    break;
            }

            this.UpdateDevice();
            this.UpdateFields();
        }
    }
}
