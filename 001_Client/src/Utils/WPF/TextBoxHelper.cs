using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CyviNor.Client.Utils.WPF
{
    /// <summary>
    /// Supports watermarks on text boxes. The ShowWatermark property is true
    /// while the text box is empty and not focused.
    /// </summary>
    public class TextBoxHelper
    {
        /// <summary>
        /// Boxes whose handlers are attached, so a repeated Watermark change does not attach them
        /// twice. Because the list is static, it holds a box until that box is unloaded.
        /// </summary>
        public static List<TextBox> InitializedTextBoxes = new List<TextBox>();

        #region DependencyProperties

        /// <summary>
        /// DependencyProperty for the watermark.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.RegisterAttached("Watermark",
                typeof(string), typeof(TextBoxHelper), new UIPropertyMetadata(null,
                new PropertyChangedCallback(OnWatermarkChanged)));

        /// <summary>
        /// DependencyProperty for storing whether or not to show the watermark.
        /// </summary>
        public static readonly DependencyProperty ShowWatermarkProperty =
            DependencyProperty.RegisterAttached("ShowWatermark",
                typeof(bool), typeof(TextBoxHelper), new UIPropertyMetadata(false));

        /// <summary>
        ///  Gets the Watermark property. This dependency property 
        ///  indicates text to show behind the textbox.
        /// </summary>
        public static string GetWatermark(DependencyObject d)
        {
            return (string)d.GetValue(WatermarkProperty);
        }

        /// <summary>
        ///  Sets the Watermark property). This dependency property 
        ///  indicates text to show behind the textbox.
        /// </summary>
        public static void SetWatermark(DependencyObject d, string value)
        {
            d.SetValue(WatermarkProperty, value);
        }

        /// <summary>
        ///  Gets the ShowWatermark property). This dependency property 
        ///  indicates whether or not to show the watermark.
        /// </summary>
        public static bool GetShowWatermark(DependencyObject d)
        {
            return (bool)d.GetValue(ShowWatermarkProperty);
        }

        /// <summary>
        ///  Sets the ShowWatermark property). This dependency property 
        ///  indicates whether or not to show the watermark.
        /// </summary>
        public static void SetShowWatermark(DependencyObject d, bool value)
        {
            d.SetValue(ShowWatermarkProperty, value);
        }
        #endregion

        #region Event handling

        private static void OnWatermarkChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            EvaluateShowWatermark(textBox);
            if (!InitializedTextBoxes.Contains(textBox))
            {
                if (textBox != null)
                {
                    // Focus and text changes re-evaluate ShowWatermark, since it depends on both.
                    textBox.GotFocus += TextBoxGotFocus;
                    textBox.LostFocus += TextBoxLostFocus;
                    textBox.TextChanged += TextBoxTextChanged;
                    textBox.Unloaded += TextBoxUnloaded;
                }
                InitializedTextBoxes.Add(textBox);
            }
        }

        private static void EvaluateShowWatermark(TextBox textBox)
        {
            // Example: an empty box shows the watermark only while unfocused, and any text hides
            // it.
            textBox.SetValue(ShowWatermarkProperty, (!textBox.IsFocused) && textBox.Text == string.Empty);
        }

        private static void TextBoxTextChanged(object sender, RoutedEventArgs e)
        {
            EvaluateShowWatermark(sender as TextBox);
        }

        private static void TextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            EvaluateShowWatermark(sender as TextBox);
        }

        private static void TextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            EvaluateShowWatermark(sender as TextBox);
        }

        private static void TextBoxUnloaded(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                textBox.GotFocus -= TextBoxGotFocus;
                textBox.LostFocus -= TextBoxLostFocus;
                textBox.TextChanged -= TextBoxTextChanged;
                textBox.Unloaded -= TextBoxUnloaded;
                // On unload the handlers are detached and the box leaves the static list. Loaded
                // runs the setup again if the same box is shown again.
                textBox.Loaded += TextBoxLoaded;
            }
            InitializedTextBoxes.Remove(textBox);
        }

        private static void TextBoxLoaded(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Detached first, so each reload attaches the handlers once.
            textBox.Loaded -= TextBoxLoaded;
            // Empty event args are enough, because OnWatermarkChanged only uses the box.
            OnWatermarkChanged(textBox, new DependencyPropertyChangedEventArgs());
        }

        #endregion //Event handling
    }
}
