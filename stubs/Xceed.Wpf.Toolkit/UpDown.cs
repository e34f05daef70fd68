// Stand-in for the Xceed Extended WPF Toolkit (not served by NuGet here): the IntegerUpDown and DateTimeUpDown that
// the parameter controls (001) and TELIDProgram's AdvancedWindow (007) use, with the members they call.
// A text box: it shows Value, takes typed text when it loses focus, Up/Down keys step it; Value stays within bounds.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// The real toolkit's DateTimeFormat has more members, such as ShortDate, LongDate and
    /// ShortTime; this stub defines only these three.
    /// </summary>
    public enum DateTimeFormat
    {
        Custom,
        FullDateTime,
        LongTime
    }

    /// <summary>
    /// This stub derives straight from TextBox, so it has no spinner buttons, unlike the real
    /// toolkit, where a text box is one part of the control's template. Here the Up and Down keys
    /// are the only way to step the value.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T), typeof(UpDownBase<T>));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Value within Minimum and Maximum (a null bound is none).
        /// </summary>
        protected abstract T Clamp(T _value);
        protected abstract T Step(T _value, int _direction);
        protected abstract string ToText(T _value);
        protected abstract bool TryParse(string _text, out T _value);

        private static object CoerceValue(DependencyObject _d, object _value)
        {
            return ((UpDownBase<T>)_d).Clamp((T)_value);
        }

        private static void OnValueChanged(DependencyObject _d, DependencyPropertyChangedEventArgs _e)
        {
            UpDownBase<T> upDown = (UpDownBase<T>)_d;
            upDown.Text = upDown.ToText((T)_e.NewValue);
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(_e.OldValue, _e.NewValue, ValueChangedEvent));
        }

        protected override void OnLostFocus(RoutedEventArgs _e)
        {
            base.OnLostFocus(_e);
            if (TryParse(Text, out T value)) { Value = value; }
            Text = ToText(Value);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs _e)
        {
            base.OnPreviewKeyDown(_e);
            if (_e.Key == Key.Up || _e.Key == Key.Down)
            {
                Value = Step(Value, _e.Key == Key.Up ? 1 : -1);
                _e.Handled = true;
            }
        }
    }

    public class IntegerUpDown : UpDownBase<int?>
    {
        public IntegerUpDown()
        {
            Minimum = int.MinValue;
            Maximum = int.MaxValue;
        }

        protected override int? Clamp(int? _value)
        {
            if (_value == null) { return null; }
            if (Minimum != null && _value < Minimum) { return Minimum; }
            if (Maximum != null && _value > Maximum) { return Maximum; }
            return _value;
        }

        protected override int? Step(int? _value, int _direction)
        {
            // This stub always steps by one and has no Increment property, unlike the real
            // IntegerUpDown.
            return (_value ?? 0) + _direction;
        }

        protected override string ToText(int? _value)
        {
            return _value?.ToString(CultureInfo.CurrentCulture) ?? "";
        }

        protected override bool TryParse(string _text, out int? _value)
        {
            bool ok = int.TryParse(_text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int value);
            _value = value;
            return ok;
        }
    }

    public class DateTimeUpDown : UpDownBase<DateTime?>
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(DateTimeFormat), typeof(DateTimeUpDown),
            new PropertyMetadata(DateTimeFormat.FullDateTime));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(DateTimeUpDown));

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        /// <summary>
        /// Date and time by default (FullDateTime), the time alone on LongTime or a Custom format without its string.
        /// </summary>
        private string Pattern
        {
            get
            {
                if (Format == DateTimeFormat.FullDateTime) { return "F"; }
                return Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString) ? FormatString : "T";
            }
        }

        protected override DateTime? Clamp(DateTime? _value)
        {
            if (_value == null) { return null; }
            if (Minimum != null && _value < Minimum) { return Minimum; }
            if (Maximum != null && _value > Maximum) { return Maximum; }
            return _value;
        }

        /// <summary>
        /// Steps the smallest unit the pattern shows.
        /// </summary>
        protected override DateTime? Step(DateTime? _value, int _direction)
        {
            // The real DateTimeUpDown steps the date or time part under the caret. This stub steps
            // seconds when the pattern contains "s" or is a single-letter standard pattern, and
            // minutes otherwise.
            DateTime value = _value ?? DateTime.Today;
            return Pattern.Contains("s") || Pattern.Length == 1 ? value.AddSeconds(_direction) : value.AddMinutes(_direction);
        }

        protected override string ToText(DateTime? _value)
        {
            return _value?.ToString(Pattern, CultureInfo.CurrentCulture) ?? "";
        }

        protected override bool TryParse(string _text, out DateTime? _value)
        {
            bool ok = DateTime.TryParseExact(_text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime value);
            // a typed date counts where the pattern shows one; else the time goes on the old date
            bool showsDate = Pattern == "F" || Pattern.IndexOfAny(new[] { 'd', 'M', 'y' }) >= 0;
            _value = ok ? (showsDate ? value : Value?.Date.Add(value.TimeOfDay) ?? value) : Value;
            return ok;
        }
    }
}
