/*
 * Integer spinner made of a text box and up and down buttons, bounded by MinimumValue and
 * MaximumValue and seeded with StartValue. Button clicks step the parsed text by one within the
 * bounds. Arrow keys in the text box raise those clicks and show the matching button as pressed
 * until the key is released. Every text change is checked and clamped, and the three values are
 * dependency properties so XAML can set or bind them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyviNor.Client.Views.Standard.Elements
{
	///<summary> Interaction logic for FlatIntegerSpinner.xaml</summary>
	public partial class FlatIntegerSpinner : UserControl
	{
		/// <summary>
		/// Registered without metadata, so all three values default to 0; with both bounds left at
		/// 0 the text is clamped to 0 and neither button changes it.
		/// </summary>
		public static readonly DependencyProperty MaximumProperty =
			DependencyProperty.Register("MaximumValue", typeof(int), typeof(FlatIntegerSpinner));
		public static readonly DependencyProperty MinimumProperty =
			DependencyProperty.Register("MinimumValue", typeof(int), typeof(FlatIntegerSpinner));
		public static readonly DependencyProperty StartValueProperty =
			DependencyProperty.Register("StartValue", typeof(int), typeof(FlatIntegerSpinner));

		public int MaximumValue
		{
			get
			{
				return (int)this.GetValue(FlatIntegerSpinner.MaximumProperty);
			}
			set
			{
				this.SetValue(FlatIntegerSpinner.MaximumProperty, value);
			}
		}

		public int MinimumValue
		{
			get
			{
				return (int)this.GetValue(FlatIntegerSpinner.MinimumProperty);
			}
			set
			{
				this.SetValue(FlatIntegerSpinner.MinimumProperty, value);
			}
		}

		public int StartValue
		{
			get
			{
				return (int)this.GetValue(FlatIntegerSpinner.StartValueProperty);
			}
			set
			{
				this.SetValue(FlatIntegerSpinner.StartValueProperty, value);
			}
		}

		public FlatIntegerSpinner()
		{
		}

		/// <summary>
		/// Components are built here and not in the constructor so that StartValue, which XAML sets
		/// after construction but before initialization, is already known; writing it to the text
		/// box raises TextChanged, which clamps it.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			InitializeComponent();
			base.OnInitialized(e);
			IntegerSpinnerTextBox.Text = StartValue.ToString();
		}

		private void IntegerSpinnerButtonUPClick(object sender, RoutedEventArgs e)
		{
			// Empty text counts as 0. Example with MaximumValue 10: text 9 becomes 10, and at 10
			// the click does nothing.
			int value = IntegerSpinnerTextBox.Text != "" ? Convert.ToInt32(IntegerSpinnerTextBox.Text) : 0;

			if (value < MaximumValue)
			{
				IntegerSpinnerTextBox.Text = Convert.ToString(value + 1);
			}
		}

		private void IntegerSpinnerButtonDownClick(object sender, RoutedEventArgs e)
		{
			int valueMinus = IntegerSpinnerTextBox.Text != "" ? Convert.ToInt32(IntegerSpinnerTextBox.Text) : 0;

			if (valueMinus > MinimumValue)
			{
				IntegerSpinnerTextBox.Text = Convert.ToString(valueMinus - 1);
			}
		}

		private void IntegerSpinnerTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				IntegerSpinnerButtonUP.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
				// IsPressed has no public setter, so reflection sets it to make the button look
				// pressed while the key is held; the key-up handler clears it.
				typeof(System.Windows.Controls.Button)
					.GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(IntegerSpinnerButtonUP, new object[] { true });
			}
			if (e.Key == Key.Down)
			{
				IntegerSpinnerButtonDown.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
				typeof(System.Windows.Controls.Button)
					.GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(IntegerSpinnerButtonDown, new object[] { true });
			}
		}

		private void IntegerSpinnerTextBoxPreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				typeof(System.Windows.Controls.Button)
					.GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(IntegerSpinnerButtonUP, new object[] { false });
			}
			if (e.Key == Key.Down)
			{
				typeof(System.Windows.Controls.Button)
					.GetMethod("set_IsPressed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke(IntegerSpinnerButtonDown, new object[] { false });
			}
		}

		/// <summary>
		/// Example with bounds 1 to 10: typing 15 becomes 10. For non-numeric text, TryParse leaves
		/// result at 0, so the text is first reset to StartValue and then set to 1. Empty text also
		/// ends up as 1. Each assignment to Text raises this handler again.
		/// </summary>
		private void IntegerSpinnerTextBoxTextChanged(object sender, TextChangedEventArgs e)
		{
			int result = 0;
			if (IntegerSpinnerTextBox.Text != "" && !int.TryParse(IntegerSpinnerTextBox.Text, out result))
			{
				IntegerSpinnerTextBox.Text = StartValue.ToString();
			}
			if (result > MaximumValue)
			{
				IntegerSpinnerTextBox.Text = MaximumValue.ToString();
			}
			if (result < MinimumValue)
			{
				IntegerSpinnerTextBox.Text = MinimumValue.ToString();
			}
			// Keeps the caret after the last character, also after the text was replaced above.
			IntegerSpinnerTextBox.SelectionStart = IntegerSpinnerTextBox.Text.Length;
		}
	}
}
