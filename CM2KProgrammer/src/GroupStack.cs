using System;
using Eto.Drawing;
using Eto.Forms;
using System.Collections.Generic;

namespace CM2KProgrammer
{
	//Construct button bar constructs a vertical column of buttons, that act like
	//radio buttons, except their layout can be more flexible
	public class GroupStack
	{
		public StackLayout Stack { get; private set; }

		public event EventHandler<RadioPosition> OnSelectedChange;


		//radio button index used to generate text and items and this can be passed into the slected setter to update the group
		public RadioPosition Selected
		{
			get
			{
				var n = 0;
				foreach (var button in m_buttons)
				{
					if (button.Checked)
					{
						return new RadioPosition()
						{
							Text = button.Text,
							Position = n,
						};
					}
					n++;
				}
				// With nothing checked, both Text and Position come back null.
				return new RadioPosition();
			}
			set
			{
				// A null position, or one past the end, leaves the selection unchanged. A negative
				// position is not filtered out here.
				if (value.Position != null &&
					value.Position < m_buttons.Length)
				{
					m_buttons[value.Position.Value].Checked = true;
				}
			}

		}

		private EventHandler<EventArgs>[] eventHandlers;
		/// <summary>
		/// Selection events come from Executed on each command, because one command is attached per
		/// radio button.
		/// </summary>
		private Command[] commands; //eto radio buttons are a little odd. we attach a command to each of them radio button to create events
		private RadioButton[] m_buttons;

        public GroupStack(string title,
                        string[] items,
                        int dividerWidth,
                        int width)
		{
			commands = new Command[items.Length];
			for (var i = 0; i < items.Length; i++)
			{
				commands[i] = new Command();
				commands[i].MenuText = items[i];
			}

			m_buttons = new RadioButton[items.Length];
			for (var i = 0; i < items.Length; i++)
			{
				// Every later button is grouped with the first one, which keeps the options
				// mutually exclusive.
				if (i > 0)
					m_buttons[i] = new RadioButton(m_buttons[0]);
				else
					m_buttons[i] = new RadioButton();
				m_buttons[i].Text = items[i];
				m_buttons[i].Command = commands[i];
			}

			eventHandlers = new EventHandler<EventArgs>[items.Length];
			for (var i = 0; i < items.Length; i++)
			{
				var button = m_buttons[i];
				var text = items[i];
				var position = i;
				// Each handler captures its own copies of the button, text and index, so every
				// command reports the option it was built for rather than the last loop value.
				eventHandlers[i] = delegate
				{
					OnSelectedChange?.Invoke(button, new RadioPosition()
					{
						Text = text,
						Position = position,
					});
				};
				commands[i].Executed += eventHandlers[i];
			}

			this.Stack = new StackLayout();

            Stack.Orientation = Orientation.Vertical;
            Stack.Items.Add(new Label() { Text = title, Width = width });
			Stack.Items.Add(new Divider() { Width = dividerWidth, Height = 10, });
			foreach (var i in m_buttons)
				Stack.Items.Add(i);
		}

		/// <summary>
		/// The given items are indented under the header by a 10-wide vertical divider, below a
		/// 600-wide horizontal rule.
		/// </summary>
		public static StackLayout HeaderStack(string header, params StackLayoutItem[] items)
		{
			var itemStack = new StackLayout();
			foreach (var i in items)
				itemStack.Items.Add(i);
			itemStack.Orientation = Orientation.Vertical;

			var indentStack = new StackLayout
			{
				Items =  {
					new Divider { Width = 10, Height  = 100 },
					itemStack
				},
				Orientation = Orientation.Horizontal
			};

			var vstack = new StackLayout();
			vstack.Items.Add(new Label()
			{
				Text = header
			});
			vstack.Items.Add(new Divider()
			{
				Width = 600,
				Height = 10
			});
			vstack.Items.Add(indentStack);
			vstack.Orientation = Orientation.Vertical;
			return vstack;
		}
	}

	public class RadioPosition
    {
        public string Text { get; set;  }
        public int? Position { get; set; }
    }
}
