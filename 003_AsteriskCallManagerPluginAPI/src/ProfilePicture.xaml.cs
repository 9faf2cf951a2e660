/*
 * A rounded-avatar control that clips its DefaultImage and ProfileImage elements to an ellipse
 * filling its Width and Height while Shape is Circle, and removes the clip otherwise. SetImageClip
 * recomputes that clip in three places: in the constructor, whenever Width or Height changes
 * through OnPropertyChanged, and whenever Shape changes through the OnShapeChanged metadata
 * callback. Source is a dependency property holding the picture as an ImageSource.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AsteriskCallManagerPluginAPI {
    public partial class ProfilePicture : UserControl {

        public ProfilePicture() {
            this.InitializeComponent();

            // Runs after InitializeComponent because SetImageClip reads the named image elements
            // it creates.
            SetImageClip(this);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            if (e.Property == HeightProperty || e.Property == WidthProperty) {
                SetImageClip(this);
            }
            // Still passed on to the base so ordinary dependency property handling runs for every
            // property.
            base.OnPropertyChanged(e);
        }

        public ImageSource Source {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public static readonly DependencyProperty SourceProperty
            = DependencyProperty.Register("Source",
                                          typeof(ImageSource),
                                          typeof(ProfilePicture),
                                          new PropertyMetadata(null));

        public ProfilePictureShape Shape {
            get => (ProfilePictureShape)GetValue(ShapeProperty);
            set => SetValue(ShapeProperty, value);
        }

        public enum ProfilePictureShape {
            Circle,
            Square
        }

        public static readonly DependencyProperty ShapeProperty
            = DependencyProperty.Register("Shape",
                                          typeof(ProfilePictureShape),
                                          typeof(ProfilePicture),
                                          new PropertyMetadata(ProfilePictureShape.Circle, OnShapeChanged)
                                          );

        private static void OnShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is ProfilePicture p) {
                SetImageClip(p);
            }
        }

        /// <summary>
        /// An unset Width or Height is NaN in WPF, which fails the &gt; 0 tests, so the clip is
        /// cleared. For Width 80 and Height 60 the ellipse is centered at (40,30) with radii 40 and
        /// 30.
        /// </summary>
        public static void SetImageClip(ProfilePicture p) {
            if (p.Shape == ProfilePictureShape.Circle && p.Width > 0 && p.Height > 0) {
                double xr = p.Width / 2;
                double yr = p.Height / 2;

                var clip = new EllipseGeometry {
                    Center = new System.Windows.Point {
                        X = xr,
                        Y = yr
                    },
                    RadiusX = xr,
                    RadiusY = yr
                };
                // Both images share the same geometry instance.
                p.DefaultImage.Clip = clip;
                p.ProfileImage.Clip = clip;
            }
            else {
                p.DefaultImage.Clip = null;
                p.ProfileImage.Clip = null;
            }
        }
    }
}
