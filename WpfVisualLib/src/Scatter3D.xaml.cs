/*
 * Makes a Scatter3DControl the data context of this user control. Setting the Model dependency
 * property validates the value. Each change then copies Model into DataContext, so bindings in the
 * control's markup resolve against the current model.
 */
using System.Windows;
using System.Windows.Controls;
using WpfVisualLib.Properties;

namespace WpfVisualLib
{
    public partial class Scatter3D : UserControl
    {
        /// <summary>
        /// A change to Model invalidates measure and render. The validator also accepts null, so
        /// Model can be cleared.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(Scatter3DControl), typeof(Scatter3D), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, ModelPropertyChanged), ModelValidate);
        public Scatter3DControl Model
        {
            get { return (Scatter3DControl)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }
        private static bool ModelValidate(object value)
        {
            return value == null || value is Scatter3DControl;
        }

        private static void ModelPropertyChanged(DependencyObject d, 
            DependencyPropertyChangedEventArgs e)
        {
            // Reads Model back instead of e.NewValue. Inside the change callback both already hold
            // the new value.
            if (d is Scatter3D s3D)
                s3D.DataContext = s3D.Model;
        }

        public Scatter3D()
        {
            InitializeComponent();
        }
    }
}
