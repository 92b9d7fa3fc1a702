// A plain stand-in for the Extended WPF Toolkit's IntegerUpDown, written from the callers in src/
// (SettingDisplay, SettingRecording, AddScreenCapture): a text box for a whole number with two
// buttons (and the Up and Down keys) that step it by one.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged, CoerceValueToRange));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown),
                new PropertyMetadata(int.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown),
                new PropertyMetadata(int.MaxValue, OnRangeChanged));

        private readonly TextBox textBox;
        private bool settingFromText;

        /// <summary>
        /// Unlike the toolkit's control, this stub has no mouse-wheel spinning: only the two
        /// buttons and the Up and Down keys change the number.
        /// </summary>
        public IntegerUpDown()
        {
            textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            textBox.TextChanged += OnTextChanged;
            textBox.LostFocus += delegate { ShowValue(); };
            textBox.PreviewKeyDown += OnTextBoxKeyDown;

            RepeatButton up = new RepeatButton { Content = "\u25B2", FontSize = 6, Padding = new Thickness(3, 0, 3, 0) };
            up.Click += delegate { Step(1); };
            RepeatButton down = new RepeatButton { Content = "\u25BC", FontSize = 6, Padding = new Thickness(3, 0, 3, 0) };
            down.Click += delegate { Step(-1); };

            UniformGrid buttons = new UniformGrid { Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            DockPanel.SetDock(buttons, Dock.Right);

            DockPanel panel = new DockPanel();
            panel.Children.Add(buttons);
            panel.Children.Add(textBox);
            Content = panel;
        }

        /// <summary>
        /// The number shown, kept between Minimum and Maximum; null while none is set.
        /// </summary>
        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static object CoerceValueToRange(DependencyObject d, object baseValue)
        {
            IntegerUpDown upDown = (IntegerUpDown)d;
            int? value = (int?)baseValue;
            if (!value.HasValue)
            {
                return null;
            }

            return Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, value.Value));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IntegerUpDown upDown = (IntegerUpDown)d;
            if (!upDown.settingFromText)
            {
                upDown.ShowValue();
            }
        }

        /// <summary>
        /// A whole number typed in becomes the Value at once; other text is left until the box
        /// loses focus, when the Value is shown again.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (int.TryParse(textBox.Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int typed))
            {
                settingFromText = true;
                try
                {
                    Value = typed;
                }
                finally
                {
                    settingFromText = false;
                }
            }
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Step(1);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                Step(-1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The step is fixed at one here, while the toolkit's IntegerUpDown takes it from its
        /// Increment property, which this stub does not have.
        /// </summary>
        private void Step(int delta)
        {
            long next = Value.HasValue ? (long)Value.Value + delta : 0;
            Value = (int)Math.Max(Minimum, Math.Min(Maximum, next));
        }

        private void ShowValue()
        {
            string text = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
            if (textBox.Text != text)
            {
                textBox.Text = text;
            }
        }
    }
}
