// Stand-in for the in-house control EcViewControls.HexEditTextBox: a plain WPF TextBox that shows and
// edits an unsigned number in hexadecimal through its bindable Value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EcViewControls
{
    /// <summary>
    /// Shows <see cref="Value"/> as "0x" and <see cref="Digits"/> hex digits; the typed text (with or without
    /// "0x") becomes the value on Enter or when the box loses the focus, an invalid text is replaced by the value.
    /// </summary>
    public class HexEditTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(uint), typeof(HexEditTextBox),
            new FrameworkPropertyMetadata(0u, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty DigitsProperty = DependencyProperty.Register(
            "Digits", typeof(int), typeof(HexEditTextBox), new PropertyMetadata(4, OnValueChanged));

        public HexEditTextBox()
        {
            ShowValue();
        }

        public uint Value
        {
            get { return (uint)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Digits
        {
            get { return (int)GetValue(DigitsProperty); }
            set { SetValue(DigitsProperty, value); }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
            }
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Commit();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HexEditTextBox)d).ShowValue();
        }

        private void ShowValue()
        {
            Text = "0x" + Value.ToString("X" + Math.Max(Digits, 1), CultureInfo.InvariantCulture);
        }

        private void Commit()
        {
            string text = (Text ?? string.Empty).Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            uint value;
            if (uint.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                SetCurrentValue(ValueProperty, value);
            }
            ShowValue();
        }
    }
}
