/*
 * Drives Adjuster and GroupStack widgets through their private slider, stepper, text box and radio
 * buttons, which MainFormTests.Field reaches by reflection. The tests check what each control
 * shows and which changes raise events. Changes made through the user's controls are expected to
 * raise events, and values set from code are not.
 */
using System.Collections.Generic;
using Eto.Forms;
using Xunit;
using static CM2KProgrammer.Tests.MainFormTests;
using swf = System.Windows.Forms;

namespace CM2KProgrammer.Tests
{
    public class AdjusterTests
    {
        /// <summary>
        /// Shares the one Eto application that MainFormTests sets up, so both classes build widgets
        /// on the same application.
        /// </summary>
        static readonly Application App = MainFormTests.App;

        [Fact]
        public void SliderAndStepperMapOntoMinMaxAndStep()
        {
            // A range of 0 to 10 in steps of 0.5 gives 20 slider positions, so slider position 7
            // means 0 + 7 × 0.5 = 3.5.
            var adjuster = new Adjuster("Gain", "%", 0, 10, 0.5, 100);
            var slider = Field<Slider>(adjuster, "slider");
            var changes = new List<double>();
            adjuster.OnValueChanged += (sender, value) => changes.Add(value);
            Assert.Equal(20, slider.MaxValue);
            Assert.Equal(5, adjuster.Value);

            slider.Value = 7;
            Assert.Equal(3.5, adjuster.Value);
            Assert.Equal("3.5%", Field<TextBox>(adjuster, "box").Text);

            // The stepper's WinForms control holds two buttons: index 0 raises the value by one
            // step and index 1 lowers it.
            var arrows = ((swf.Control)Field<Stepper>(adjuster, "stepper").ControlObject).Controls;
            ((swf.Button)arrows[0]).PerformClick();
            Assert.Equal(4, adjuster.Value);
            Assert.Equal(8, slider.Value);
            ((swf.Button)arrows[1]).PerformClick();
            ((swf.Button)arrows[1]).PerformClick();
            Assert.Equal(3, adjuster.Value);
            Assert.Equal(new[] { 3.5, 4, 3.5, 3 }, changes);

            // A value set by code moves the slider and raises nothing, even when the slider
            // stays where it is; the next slider move is still taken.
            adjuster.Value = 2.1;
            // 2.2 / 0.5 = 4.4 lands on slider position 4, the same position 2.1 gave, while the
            // box shows the exact 2.2.
            adjuster.Value = 2.2;
            Assert.Equal(4, slider.Value);
            Assert.Equal("2.2%", Field<TextBox>(adjuster, "box").Text);
            slider.Value = 10;
            Assert.Equal(5, adjuster.Value);
            Assert.Equal(new[] { 3.5, 4, 3.5, 3, 5 }, changes);

            // The stepper stops at the ends of the range.
            adjuster.Value = 10;
            ((swf.Button)arrows[0]).PerformClick();
            Assert.Equal(10, adjuster.Value);
        }

        [Fact]
        public void GroupStackSelectsOneOptionAndReportsClicks()
        {
            var group = new GroupStack("Sweep", new[] { "90", "100", "120" }, 100, 140);
            var buttons = Field<RadioButton[]>(group, "m_buttons");
            var events = new List<RadioPosition>();
            group.OnSelectedChange += (sender, position) => events.Add(position);
            Assert.Null(group.Selected.Position);

            // Position 3 is past the last of the three options, and an empty position has no
            // number, so both leave position 2 selected.
            group.Selected = new RadioPosition { Position = 2 };
            group.Selected = new RadioPosition { Position = 3 };
            group.Selected = new RadioPosition();
            Assert.Equal(2, group.Selected.Position);
            Assert.Equal("120", group.Selected.Text);
            Assert.Empty(events);

            ((swf.RadioButton)buttons[1].ControlObject).PerformClick();
            Assert.Equal(1, group.Selected.Position);
            Assert.False(buttons[2].Checked);
            var clicked = Assert.Single(events);
            Assert.Equal(1, clicked.Position);
            Assert.Equal("100", clicked.Text);
        }
    }
}
