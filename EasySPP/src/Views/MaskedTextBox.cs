/*
 * Filters each typed character before the base TextBox inserts it, and MaskCompleted tests the
 * whole text for six colon-separated uppercase hex pairs.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace EasySPP
{
    // A text box for a BD address XX:XX:XX:XX:XX:XX: hex digits only, the colons come by themselves
    public class MaskedTextBox : TextBox
    {
        public bool MaskCompleted
        {
            get { return Regex.IsMatch(Text, "^([0-9A-F]{2}:){5}[0-9A-F]{2}$"); }
        }

        public MaskedTextBox()
        {
            MaxLength = 17;
            CharacterCasing = CharacterCasing.Upper;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (e.Text.Length == 0 || !Uri.IsHexDigit(e.Text[0]))
            {
                e.Handled = true;
                return;
            }
            // Typing at the end of "AB" (length 2, 2 % 3 == 2) first makes "AB:"; at 17, twelve
            // digits and five colons, no colon is added.
            if (CaretIndex == Text.Length && Text.Length % 3 == 2 && Text.Length < MaxLength)
            {
                Text += ":";
                CaretIndex = Text.Length;
            }
            base.OnPreviewTextInput(e);
        }
    }
}
