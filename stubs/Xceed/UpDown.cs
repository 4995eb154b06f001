// Stand-in for the Xceed WPF toolkit's numeric boxes (Xceed.Wpf.Toolkit IntegerUpDown, LongUpDown),
// which are not served: small working text boxes with the members the add-in's XAML and code use
// (Value, Minimum, Maximum, ValueChanged). Typing a number sets Value; the arrow keys step it.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        /// <summary>
        /// Minimum and Maximum start as null here, so Value is not clamped until they are set,
        /// while Xceed's IntegerUpDown and LongUpDown default them to the type's smallest and
        /// largest values.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T?), typeof(UpDownBase<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(T?), typeof(UpDownBase<T>));
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public T? Value { get => (T?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public T? Minimum { get => (T?)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public T? Maximum { get => (T?)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        protected abstract bool TryParse(string text, out T value);
        protected abstract T Add(T value, int step);

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var box = (UpDownBase<T>)d;
            if (!(baseValue is T value)) return baseValue;
            if (box.Minimum.HasValue && value.CompareTo(box.Minimum.Value) < 0) return box.Minimum.Value;
            if (box.Maximum.HasValue && value.CompareTo(box.Maximum.Value) > 0) return box.Maximum.Value;
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            string text = e.NewValue == null ? "" : Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
            if (box.Text != text) box.Text = text;
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (string.IsNullOrWhiteSpace(Text)) Value = null;
            else if (TryParse(Text, out T parsed) && !parsed.Equals(Value)) Value = parsed;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key != Key.Up && e.Key != Key.Down) return;
            T start = Value ?? Minimum ?? default(T);
            // Each arrow key moves Value by a fixed 1 here; Xceed steps by its Increment property,
            // which this stub does not have.
            Value = Value.HasValue ? Add(start, e.Key == Key.Up ? 1 : -1) : start;
            e.Handled = true;
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        protected override bool TryParse(string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        protected override int Add(int value, int step) => value + step;
    }

    public class LongUpDown : UpDownBase<long>
    {
        protected override bool TryParse(string text, out long value) => long.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        protected override long Add(long value, int step) => value + step;
    }
}
