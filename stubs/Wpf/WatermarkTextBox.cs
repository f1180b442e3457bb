// Stand-in for the Xceed WPF Toolkit's WatermarkTextBox, which no registry here serves: a TextBox
// that shows its Watermark while it is empty, and while it has the focus too when
// KeepWatermarkOnGotFocus is set.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        private string watermark;
        private bool keepWatermarkOnGotFocus;

        public string Watermark
        {
            get { return watermark; }
            set { watermark = value; UpdateWatermark(); }
        }

        public bool KeepWatermarkOnGotFocus
        {
            get { return keepWatermarkOnGotFocus; }
            set { keepWatermarkOnGotFocus = value; UpdateWatermark(); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            UpdateWatermark();
        }

        // The watermark is drawn as the box's background, in grey at the left.
        private void UpdateWatermark()
        {
            if (string.IsNullOrEmpty(Text) && (!IsKeyboardFocusWithin || keepWatermarkOnGotFocus))
            {
                var label = new TextBlock { Text = watermark, Foreground = Brushes.Gray, Margin = new Thickness(2, 0, 0, 0) };
                Background = new VisualBrush(label) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
            }
            else
            {
                ClearValue(BackgroundProperty);
            }
        }
    }
}
