using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GameItemTracker.Controls
{
    /// <summary>
    /// A list to pick one entry from. SelectedFieldChanged is raised whenever the pick changes,
    /// from the list or from a binding.
    /// </summary>
    public class SelectFieldControl : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(SelectFieldControl));

        public static readonly DependencyProperty SelectedCurrentItemProperty =
            DependencyProperty.Register(nameof(SelectedCurrentItem), typeof(object), typeof(SelectFieldControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((SelectFieldControl)d).SelectedFieldChanged?.Invoke(d, EventArgs.Empty)));

        private readonly ComboBox comboBox = new();

        public event EventHandler SelectedFieldChanged;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedCurrentItem
        {
            get => GetValue(SelectedCurrentItemProperty);
            set => SetValue(SelectedCurrentItemProperty, value);
        }

        public string DisplayMemberPath
        {
            get => comboBox.DisplayMemberPath;
            set => comboBox.DisplayMemberPath = value;
        }

        public SelectFieldControl()
        {
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            comboBox.SetBinding(ComboBox.SelectedItemProperty, new Binding(nameof(SelectedCurrentItem)) { Source = this, Mode = BindingMode.TwoWay });
            Content = comboBox;
        }
    }
}
