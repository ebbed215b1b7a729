/*
 * A WPF user control that wraps an inner text box and shows a watermark while it is empty.
 * DefaultText and TextSize push their values into a TextBlock looked up in the control's resources
 * under the key "default". IsReadOnly swaps the inner box's background. Once the control loads,
 * TextSize is bound one-way to the inner box's FontSize. Typing toggles the WaterMark element's
 * visibility.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;

namespace pelteNo.Utility
{
    /// <summary>
    /// Logique d'interaction pour CustomTextBox.xaml
    /// </summary>
    public partial class CustomTextBox : UserControl
    {
        /// <summary>
        /// String Definition 用于定义字符串更改时的回调
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register(
            "DefaultText", typeof(string), typeof(CustomTextBox),
          new UIPropertyMetadata(new PropertyChangedCallback(OnPropertyChanged)));
       
        /// <summary>
        /// Object Definition
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
          "Text", typeof(object), typeof(CustomTextBox),
            new UIPropertyMetadata());

        /// <summary>
        /// Double Definition
        /// </summary>
        public static readonly DependencyProperty TextSizeProperty = DependencyProperty.Register(
            "TextSize", typeof(double), typeof(CustomTextBox),
          new UIPropertyMetadata(new PropertyChangedCallback(OnSizeChanged)));

        /// <summary>
        /// Setting this only changes the inner box's background colour in the callback below.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
          DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CustomTextBox),
          new UIPropertyMetadata(new PropertyChangedCallback(OnIsReadOnlyPropertyChanged)));

        public CustomTextBox()
        {          
            InitializeComponent();
        }
      
        /// <summary>
        /// 设置Default默认文字水印
        /// </summary>
        public string DefaultText
        {
            get
            {
                return (string)GetValue(DefaultTextProperty);
            }
            set
            {
                SetValue(DefaultTextProperty, value);
            }
        }

        /// <summary>
        /// Copies the new watermark string into the "default" TextBlock. Any exception is caught
        /// and dropped, for example a missing resource or a null new value, so the watermark just
        /// keeps its old text.
        /// </summary>
        public static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                //查找Default文本控件                           
                TextBlock text = (d as CustomTextBox).FindResource("default") as TextBlock;
                // ToString on a null NewValue throws, and the catch below absorbs it.
                text.Text = e.NewValue.ToString();
            }
            catch (Exception ex)
            {
               var _= ex.Message;
            }
        }
        
        /// <summary>
        /// Has no change callback, so setting it moves nothing into the inner box by itself.
        /// </summary>
        public object Text
        {
            get { return GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double TextSize
        {
            get
            {
                return (double)GetValue(TextSizeProperty);
            }
            set
            {
                SetValue(TextSizeProperty, value);
            }
        }
        /// <summary>
        /// Applies the new size to the same "default" TextBlock as the watermark text. Failures are
        /// discarded in the same way.
        /// </summary>
        public static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                //查找内容字体大小控件
                TextBlock text = (d as CustomTextBox).FindResource("default") as TextBlock;
                // The unboxing cast needs a double. That holds because the property is registered
                // as typeof(double).
                text.FontSize = (double)e.NewValue;

            }
            catch (Exception ex)
            {
                var _ = ex.Message;
            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
      
        /// <summary>
        /// True gives Gray and false gives Transparent. Any failure, such as the template part not
        /// existing yet, is ignored.
        /// </summary>
        public static void OnIsReadOnlyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((bool)e.NewValue)
                {
                    (d as CustomTextBox).textBox.Background = Brushes.Gray;
                }
                else
                {
                    (d as CustomTextBox).textBox.Background = Brushes.Transparent;
                }
            }
            catch (Exception)
            {
               
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {            
            // From load onwards the inner box's FontSize drives TextSize, and through
            // OnSizeChanged the watermark's font size. This binding replaces any TextSize set
            // before load, and later direct sets are overwritten whenever FontSize changes.
            SetBinding(TextSizeProperty, new Binding { Path = new PropertyPath("FontSize"), Source = this.textBox, Mode = BindingMode.OneWay });           
        }

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hidden as soon as there is one character, for example "a". It is shown again only
            // when the length drops back to zero.
            if (textBox.Text.Length > 0)
            {
                WaterMark.Visibility = Visibility.Collapsed;
            }
            else
            {
                WaterMark.Visibility = Visibility.Visible;
            }
        }
    }
}
