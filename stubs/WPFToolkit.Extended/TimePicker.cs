// A plain stand-in for the Extended WPF Toolkit's TimePicker, written from the callers in src/
// (ScheduleDayControl): a text box that shows the time of day of Value and reads a typed time when
// the box loses focus or Enter is pressed.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class TimePicker : UserControl
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(TimeSpan), typeof(TimePicker),
                new PropertyMetadata(TimeSpan.Zero));

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(TimePicker),
                new PropertyMetadata(new TimeSpan(23, 59, 0)));

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<object>), typeof(TimePicker));

        private readonly TextBox textBox;

        public TimePicker()
        {
            textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            textBox.LostFocus += delegate { ReadText(); };
            textBox.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    ReadText();
                }
            };
            Content = textBox;
        }

        /// <summary>
        /// Raised whenever Value changes, from code or from the text box.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The earliest time of day the user can type; an earlier one is raised to it.
        /// </summary>
        public TimeSpan StartTime
        {
            get { return (TimeSpan)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// The latest time of day the user can type; a later one is lowered to it.
        /// </summary>
        public TimeSpan EndTime
        {
            get { return (TimeSpan)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)d;
            picker.ShowValue();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        /// <summary>
        /// A time typed in keeps the date of Value and changes its time of day; text that is not
        /// a time puts the current Value back.
        /// </summary>
        private void ReadText()
        {
            if (DateTime.TryParse(textBox.Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out DateTime typed))
            {
                TimeSpan time = typed.TimeOfDay;
                if (time < StartTime)
                {
                    time = StartTime;
                }

                if (time > EndTime)
                {
                    time = EndTime;
                }

                DateTime date = Value.HasValue ? Value.Value.Date : default(DateTime);
                Value = date.Add(time);
            }

            ShowValue();
        }

        private void ShowValue()
        {
            textBox.Text = Value.HasValue ? Value.Value.ToString("t", CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}
