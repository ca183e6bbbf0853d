/*
 * Bindable holder for one LED's flat-field image and its statistics. It stores four metrics (max
 * ratio, average, saturated-pixel ratio and CV homogeneity), each paired with an acceptance flag.
 * The class only stores these values; it does not compute or check any metric against its flag.
 * Image and LedName always raise notifications, while the metric and flag setters return early on
 * equal values. UpdateFlatFieldStatistics is the bulk entry point that writes all eight in pairs.
 */
using GalvoTro.WPF.Core;
using System.Windows.Media.Imaging;

namespace ServiceSoftware.Views.Optical
{
    public class StackImages :NotifierBase
    {
        #region Members

        private BitmapImage _image;
        private string _ledName;
        private float _imageMaxRatio;
        private int _imageAverage;
        private bool _imageAcceptableMaxRatio;
        private bool _imageAcceptableAverage;
        private float _imageSaturatedPixelRatio;
        private float _imageCVHomogeneity;
        private bool _imageAcceptableSaturatedPixelRatio;
        private bool _imageAcceptableCVHomogeneity;

        #endregion
        public BitmapImage Image
        {
            get => _image;
            set {
                // There is no equality check, so assigning the same bitmap instance still notifies
                // and makes bound images refresh.
                _image = value;
                Notify(nameof(Image));
            }
        }
        public string LedName
        {
            get => _ledName;
            set {
                // This always notifies, even when the name text is unchanged.
                _ledName = value;
                Notify(nameof(LedName));
            }
        }

        public float ImageMaxRatio
        {
            get => _imageMaxRatio;
            set
            {
                // Floats are compared exactly, so a recomputed value that differs only in the last
                // bit still counts as a change and notifies.
                if (_imageMaxRatio == value)
                {
                    return;
                }

                _imageMaxRatio = value;
                Notify(nameof(ImageMaxRatio));
            }
        }

        public int ImageAverage
        {
            get => _imageAverage;
            set
            {
                // Integer comparison: notifying only on a real change keeps repeated identical
                // updates quiet.
                if (_imageAverage == value)
                {
                    return;
                }

                _imageAverage = value;
                Notify(nameof(ImageAverage));
            }
        }

        public bool ImageAcceptableMaxRatio
        {
            get => _imageAcceptableMaxRatio;
            set
            {
                // A flag raises a notification only when it flips, so resending the same verdict
                // leaves bound indicators untouched.
                if (_imageAcceptableMaxRatio == value)
                {
                    return;
                }

                _imageAcceptableMaxRatio = value;
                Notify(nameof(ImageAcceptableMaxRatio));

            }
        }
        public bool ImageAcceptableAverage
        {
            get => _imageAcceptableAverage;
            set
            {
                if (_imageAcceptableAverage == value)
                {
                    return;
                }

                _imageAcceptableAverage = value;
                Notify(nameof(ImageAcceptableAverage));
            }
        }

        public float ImageSaturatedPixelRatio
        {
            get => _imageSaturatedPixelRatio;
            set
            {
                // Same exact float comparison as ImageMaxRatio; an identical ratio causes no
                // notification.
                if (_imageSaturatedPixelRatio == value)
                {
                    return;
                }

                _imageSaturatedPixelRatio = value;
                Notify(nameof(ImageSaturatedPixelRatio));
            }
        }
        public float ImageCVHomogeneity
        {
            get => _imageCVHomogeneity;
            set
            {
                // Exact float comparison again; only a different homogeneity value notifies.
                if (_imageCVHomogeneity == value)
                {
                    return;
                }

                _imageCVHomogeneity = value;
                Notify(nameof(ImageCVHomogeneity));
            }
        }

        public bool ImageAcceptableSaturatedPixelRatio
        {
            get => _imageAcceptableSaturatedPixelRatio;
            set
            {
                // Like the other flags, this notifies only when its true/false value changes.
                if (_imageAcceptableSaturatedPixelRatio == value)
                {
                    return;
                }

                _imageAcceptableSaturatedPixelRatio = value;
                Notify(nameof(ImageAcceptableSaturatedPixelRatio));
            }
        }

        public bool ImageAcceptableCVHomogeneity
        {
            get => _imageAcceptableCVHomogeneity;
            set
            {
                if (_imageAcceptableCVHomogeneity == value)
                {
                    return;
                }

                _imageAcceptableCVHomogeneity = value;
                Notify(nameof(ImageAcceptableCVHomogeneity));
            }
        }

        public void UpdateFlatFieldStatistics(float ratioMax,
                                              bool ratioAcceptable,
                                              int average,
                                              bool averageAcceptable,
                                              float saturatedPixelsRatio,
                                              bool saturatedPixelsRatioAcceptable,
                                              float cvHomogeneity,
                                              bool cvHomogeneityAcceptable)
        {
            // Each metric is written before its flag, and every setter notifies on its own. A
            // single call can therefore raise up to eight notifications. Between two of them, a
            // binding may see a new value next to the previous flag.
            ImageMaxRatio = ratioMax;
            ImageAcceptableMaxRatio = ratioAcceptable;
            ImageAverage = average;
            ImageAcceptableAverage = averageAcceptable;
            ImageSaturatedPixelRatio = saturatedPixelsRatio;
            ImageAcceptableSaturatedPixelRatio = saturatedPixelsRatioAcceptable;
            ImageCVHomogeneity = cvHomogeneity;
            // The last pair written is the CV homogeneity pair, so its flag is the final property
            // to settle.
            ImageAcceptableCVHomogeneity = cvHomogeneityAcceptable;
        }
    }
}
