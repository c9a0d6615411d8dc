using System;
using Eto.Drawing;
using Eto.Forms;
using System.Collections.Generic;

namespace CM2KProgrammer
{
    //Adjuster is a composite layout that controls one value within its range, that can be manipulated by a keyboard, mouse, or slider
	public class Adjuster
    {
		public StackLayout Stack
		{
			get
			{
				return stack;
			}
		}

		private StackLayout stack;
		double min;
		double max;
		double step;
		double curvalue;
		string symbol;

		TextBox box;
		Slider slider;
		Stepper stepper;

		public double Value
		{
			get
			{
				return curvalue;
			}
			set
			{
				curvalue = value;
				UpdateValue();
			}
		}

		private int slidermax = 1024;
		public Adjuster(String Title, String Symbol, double Min, double Max, double Step, int width)
		{
			min = Min;
			max = Max;
			step = Step;
			symbol = Symbol;

			//calculate the precision of the slider
			slidermax = (int)((max - min) / step);

			box = new TextBox()
			{
				Text = "",
				Width = 70,
				TextAlignment = TextAlignment.Center,
				Enabled = false,
			};

			slider = new Slider()
			{
				Width = 75,
				MinValue = 0,
				MaxValue = slidermax,
				TickFrequency = 1,
			};

			stepper = new Stepper()
			{
				Width = 25,
				Height = 45,
			};

			slider.ValueChanged += sliderValueChanged;
			stepper.Step += Stepper_Step;

			var vstack = new StackLayout();
			vstack.Orientation = Orientation.Vertical;
			vstack.Items.Add(box);
			vstack.Items.Add(slider);

			var hstack = new StackLayout();
			hstack.Orientation = Orientation.Horizontal;
			hstack.Items.Add(vstack);
			hstack.Items.Add(stepper);

			stack = new StackLayout();
            stack.Orientation = Orientation.Vertical;
            stack.Items.Add(new Label() { Text = Title, Width = width });

            stack.Items.Add(hstack);

			//set median value for any tests
			slider.Value = slidermax / 2;
			// This is called directly so the box and value are set up even if setting the slider
			// does not raise ValueChanged.
			sliderValueChanged(this, null);
		}

		private void Stepper_Step(object sender, StepperEventArgs e)
		{
			if (e.Direction == StepperDirection.Up)
			{
				// The stepper stops at min and max.
				curvalue = Math.Min(curvalue + step, max);
			}
			else
			{
				curvalue = Math.Max(curvalue - step, min);
			}
			UpdateValue();
			OnValueChanged?.Invoke(this, curvalue);
		}

		private void sliderValueChanged(object sender, EventArgs e)
		{
			// The flag is set before the value is pushed, so the UpdateValue that follows raises
			// OnValueChanged instead of moving the slider again. The flag is always cleared
			// afterwards.
			if (!CodeChangedValue)
			{
				CodeChangedValue = true;
				// The slider position maps linearly onto the range, rounded to 2 decimals. With
				// min 0, max 10, step 0.5 there are 20 ticks, so tick 7 gives 3.5.
				curvalue = Math.Round((((double)slider.Value / slidermax)) * (max - min) + min, 2);
				UpdateValue();
			}
			CodeChangedValue = false;
		}

		//this is a flag to avoid feedback loop between sliders the textbox, also 
		//determines when Value changes when Value is set or when a user moves the
		//control
		bool CodeChangedValue = false;

		private void UpdateValue()
		{
			box.Text = curvalue.ToString("0.##") + symbol;
			if (!CodeChangedValue)
			{
				CodeChangedValue = true;

				// A value set in code moves the slider without raising OnValueChanged. The flag is
				// cleared here too, since a slider that does not move raises no change event. A value
				// outside min..max is not clamped here.
				slider.Value = (int)(((curvalue - min) / (max - min)) * slidermax);
				CodeChangedValue = false;
			}
			else
			{
				OnValueChanged?.Invoke(this, curvalue);
			}
		}

		public event EventHandler<double> OnValueChanged;

		
	}
}
