/*
 * Holds one chart's state for binding and draws the chart into a WriteableBitmap by hand. Points
 * arrive through SetChartData or SetChartPoints, which reset the visible index window. Each change
 * of data, window or size runs the same sequence: CalculateMinMax sets the axis bounds,
 * BuildChannelToColorMap gives each subsystem/channel key a colour entry, and UpdateChartImage
 * rasterises points, dashed grid lines and Y labels. startRange and endRange form a half-open
 * index window shared by all three steps, and mouse zoom moves it. The colour entries' IsActive
 * flags decide which channels are drawn, and SelectAllId summarises them as a tri-state value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;

namespace JSFFileViewer
{
    public class ChartViewModel : ViewModelBase
    {
        /// <summary>
        /// Half-open window [startRange, endRange) of point indices that the min/max, colour map
        /// and drawing loops all iterate; it is reset to the whole list when points are set.
        /// </summary>
        private int endRange;
        int startRange = 0;

        /// <summary>
        /// Title of the plot
        /// </summary>
        string _strTitle = string.Empty;
        public string Title
        {
            get {
                return _strTitle;
            }
            set
            {
                if (_strTitle != value)
                {
                    _strTitle = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// LabelXCaption as read from JSF
        /// </summary>
        string _strLabelXCaption = string.Empty;
        public string LabelXCaption
        {
            get
            {
                return _strLabelXCaption;
            }
            set
            {
                if (_strLabelXCaption != value)
                {
                    _strLabelXCaption = value;
                    OnPropertyChanged("LabelXCaption");

                    // Any caption containing "Time" gets three-decimal rounding of axis values.
                    // The converter is static, so the step applies to every chart bound to it.
                    if (_strLabelXCaption.Contains("Time"))
                    {
                        XRoundingValueConverter.SetStep(0.001);
                    }
                    else
                    {
                        XRoundingValueConverter.SetStep(0.01);
                    }
                }
            }
        }
        /// <summary>
        /// Redraws after a channel colour or visibility change, because the bitmap only reflects
        /// entry changes when it is redrawn.
        /// </summary>
        public void ColorSelectionUpdate()
        {
            UpdateChartImage();
        }

        /// <summary>
        /// LabelYCaption as read from JSF
        /// </summary>
        string _strLabelYCaption = string.Empty;
        public string LabelYCaption
        {
            get
            {
                return _strLabelYCaption;
            }
            set
            {
                if (_strLabelYCaption != value)
                {
                    _strLabelYCaption = value;
                    OnPropertyChanged("LabelYCaption");

                    // Unlike the X caption, only an exact "Time" selects the finer step here.
                    if (_strLabelYCaption == "Time")
                    {
                        YRoundingValueConverter.SetStep(0.001);
                    }
                    else
                    {
                        YRoundingValueConverter.SetStep(0.01);
                    }
                }
            }
        }

        /// <summary>
        /// X axis minimum
        /// </summary>
        double _xMin, _xMaxDisp, _xMinDisp;
        public double XMin
        {
            get
            {
                return _xMin;
            }
            set
            {
                if (_xMin != value)
                {
                    _xMin = value;
                    OnPropertyChanged("XMin");
                }
            }
        }

        /// <summary>
        /// X axis maximum (displayed)
        /// </summary>

        public static RoundingValueConverter YRoundingValueConverter = new RoundingValueConverter(0.01);
        /// <summary>
        /// Shared by all instances, so whichever chart last set its caption decides the rounding
        /// step of that axis for every bound label.
        /// </summary>
        public static RoundingValueConverter XRoundingValueConverter = new RoundingValueConverter(0.01);
        /// <summary>
        /// Display-only X bounds: for time axes CalculateMinMax shifts them to start at zero, while
        /// XMin and XMax keep the raw values used for plotting.
        /// </summary>
        public double XMaxDisp
        {
            get
            {
                return _xMaxDisp;
            }
            set
            {
                if (_xMaxDisp != value)
                {
                    _xMaxDisp = value;
                    OnPropertyChanged("XMaxDisp");
                }
            }
        }
        public double XMinDisp
        {
            get
            {
                return _xMinDisp;
            }
            set
            {
                if (_xMinDisp != value)
                {
                    _xMinDisp = value;
                    OnPropertyChanged("XMinDisp");
                }
            }
        }

        /// <summary>
        /// X axis maximum
        /// </summary>
        double _xMax;
        public double XMax
        {
            get
            {
                return _xMax;
            }
            set
            {
                if (_xMax != value)
                {
                    _xMax = value;
                    OnPropertyChanged("XMax");
                }
            }
        }

        /// <summary>
        /// Y axis minimum
        /// </summary>
        double _yMin;
        public double YMin
        {
            get
            {
                return _yMin;
            }
            set
            {
                if (_yMin != value)
                {
                    _yMin = value;
                    OnPropertyChanged("YMin");
                }
            }
        }

        /// <summary>
        /// Y axis maximum
        /// </summary>
        double _yMax;
        public double YMax
        {
            get
            {
                return _yMax;
            }
            set
            {
                if (_yMax != value)
                {
                    _yMax = value;
                    OnPropertyChanged("YMax");
                }
            }
        }

        /// <summary>
        /// Target image for drawing the chart.
        /// </summary>
        WriteableBitmap _writeableBitmapChartImage = new WriteableBitmap(1, 1, 96, 96, PixelFormats.Pbgra32, null);
        /// <summary>
        /// Starts as a 1x1 placeholder until SetImageSize gives it the control's size;
        /// UpdateChartImage always draws into whatever bitmap is current.
        /// </summary>
        public WriteableBitmap ChartImage
        {
            get
            {
                return _writeableBitmapChartImage;
            }
            set
            {
                if (_writeableBitmapChartImage != value)
                {
                    _writeableBitmapChartImage = value;
                    OnPropertyChanged("ChartImage");
                }
            }
        }

        List<ChartPoint> _listChartPoints = new List<ChartPoint>();
        /// <summary>
        /// Copies the points, widens the window to the whole list, then recomputes bounds, colours
        /// and image in that order. Drawing needs the bounds, and points whose key has no colour
        /// entry are not drawn.
        /// </summary>
        internal void SetChartPoints(IEnumerable<ChartPoint> aChartPoints)
        {
            _listChartPoints = new List<ChartPoint>(aChartPoints);
            startRange = 0;
            endRange = _listChartPoints.Count;
            CalculateMinMax();
            BuildChannelToColorMap();
            UpdateChartImage();

        }

        List<ChannelColorMapItem> _listChannelColors = new List<ChannelColorMapItem>();
        public List<ChannelColorMapItem> ChannelColorMaps
        {
            get => _listChannelColors;
            set
            {
                if (_listChannelColors != value)
                {
                    _listChannelColors = value;
                    OnPropertyChanged("ChannelColorMaps");
                    // Replacing the list re-derives the tri-state summary from the new items.
                    UpdateSelectAllId();
                }
            }
        }

        /// <summary>
        /// Call after changing individual IsActive flags so the select-all checkbox reflects them.
        /// </summary>
        public void UpdateSelectAllId()
        {

            SelectAllId = IsFilterListActive(_listChannelColors);
        }

        private bool? _selectAllId = false;
        public bool? SelectAllId { get => _selectAllId;
            set
            {
                if (_selectAllId != value)
                {
                    _selectAllId = value;
                    OnPropertyChanged("SelectAllId");

                    // True or false forces every entry to match, while null (the mixed state)
                    // leaves entries alone. When UpdateSelectAllId sets true or false, the entries
                    // already match, so SelectAll rewrites the same values.
                    if (_selectAllId == true)
                    {
                        SelectAll(_listChannelColors, true);
                    }
                    else if (_selectAllId == false)
                    {
                        SelectAll(_listChannelColors, false);
                    }
                }
            }
        }

        private static void SelectAll(List<ChannelColorMapItem> filterList, bool select)
        {
            filterList.ForEach(i => i.IsActive = select);
        }

        /// <summary>
        /// All active gives true, none active gives false, and a mix gives null. An empty list has
        /// no inactive entry and so gives true.
        /// </summary>
        private static bool? IsFilterListActive(List<ChannelColorMapItem> filterList)
        {
            bool anyTrues = filterList.Any(i => i.IsActive);
            bool anyFalses = filterList.Any(i => !i.IsActive);
            if (anyTrues && anyFalses)
                return null;
            else if (anyFalses)
                return false;
            else
                return true;
        }

        static int GetChannelIdx(ChartPoint aChartPoint)
        {
            // Packs the subsystem into the high byte and the channel into the low byte, e.g.
            // subsystem 2, channel 3 gives 515; ChartSubsystemChannelIdConverter unpacks the same
            // layout.
            return (aChartPoint.Subsystem << 8) + aChartPoint.Channel;
        }

        void CalculateMinMax()
        {
            // With no points, all bounds become zero, which UpdateChartImage later widens to -1..1
            // on Y.
            if (_listChartPoints.Count == 0)
            {
                YMax = YMin = XMin = XMax = 0;
                return;
            }

            // Seeded from the first point in the window, so no sentinel values are needed.
            double xMin = _listChartPoints[startRange].Point.X;
            double xMax = xMin;
            double yMin = _listChartPoints[startRange].Point.Y;
            double yMax = yMin;

            for (int i=startRange; i<endRange; i++)
            {
                double x = _listChartPoints[i].Point.X;
                if (xMin > x)
                {
                    xMin = x;
                }
                else if (xMax < x)
                {
                    xMax = x;
                }

                double y = _listChartPoints[i].Point.Y;
                if (yMin > y)
                {
                    yMin = y;
                }
                else if (yMax < y)
                {
                    yMax = y;
                }
            }

            XMin = xMin;
            XMax = xMax;
            YMin = yMin;
            YMax = yMax;


            XMinDisp = xMin;
            XMaxDisp = XMax;
            // Time axes show elapsed time from the window start. With "(ms)" the span is scaled by
            // 1000, so X from 10.2 to 10.5 displays as 0 to 300.
            if (LabelXCaption.Contains("Time"))
            {
                XMinDisp = 0;
                XMaxDisp = LabelXCaption.Contains("(ms)") ?  (xMax - xMin) * 1000.0 : xMax - xMin;
            }
        }

        void BuildChannelToColorMap()
        {
            List<Color> arrChartColors = new List<Color>()
            {
                Colors.Blue, Colors.Black, Colors.Green, Colors.Red, Colors.Cyan, Colors.Magenta, Colors.Yellow
            };

            // The old entries are copied before the list is cleared, so a channel seen before
            // keeps its colour and IsActive setting across zooms and reloads.
            List<ChannelColorMapItem> listOldChannelColors = _listChannelColors.ToList();
            _listChannelColors.Clear();
            for (int i = startRange; i < endRange; i++)
            {
                int nColorIdx = GetChannelIdx(_listChartPoints[i]);

                ChannelColorMapItem item = _listChannelColors.FirstOrDefault(o => o.ChannelId == nColorIdx);
                if (item == null)
                {
                    // A new key takes the palette colour at the rebuilt list's current length
                    // modulo seven, so an entry added when seven exist wraps back to blue. Bytes
                    // are stored B, G, R, A to match the Pbgra32 pixel layout used when drawing.
                    Color clr = arrChartColors[_listChannelColors.Count % arrChartColors.Count];
                    var bytes = new byte[] { clr.B, clr.G, clr.R, clr.A };

                    _listChannelColors.Add(listOldChannelColors.FirstOrDefault(o => o.ChannelId == nColorIdx) ?? new ChannelColorMapItem(nColorIdx, bytes));
                }
            }

            // The list object itself is unchanged, so the ChannelColorMaps setter never fires and
            // the change is announced here instead.
            OnPropertyChanged("ChannelColorMaps");
        }

        internal void SetImageSize(SizeChangedEventArgs e)
        {
            // Each dimension is kept at least one pixel, because a collapsed control reports zero
            // and a WriteableBitmap cannot be created with zero size.
            ChartImage = new WriteableBitmap(Math.Max(1, (int)e.NewSize.Width), Math.Max(1, (int)e.NewSize.Height), 96, 96, PixelFormats.Pbgra32, null);
            UpdateChartImage();
        }

        /// <summary>
        /// Scratch pixel buffer reused between redraws. It only grows, so a smaller bitmap uses
        /// just its first 4*width*height bytes.
        /// </summary>
        byte[] _tmpBuffer = new byte[4];
        /// <summary>
        /// pX is used directly as the first point index shown. The left button zooms in by cutting
        /// endRange by 7 percent (1000 to 930), and the right button zooms out by growing it 7
        /// percent rounded up (930 to 996), capped at the point count. Both branches run if both
        /// buttons are down, and the redraw follows either way.
        /// </summary>
        internal void SetZoomParm(System.Windows.Input.MouseEventArgs e, int pX)
        {

            if (e.LeftButton != System.Windows.Input.MouseButtonState.Released)
            {


                startRange = pX;
                endRange = (int)(endRange - endRange * 0.07);

                // A start past the last point falls back to the final 7 percent of the list.
                if (startRange > _listChartPoints.Count - 1)
                {
                    startRange = (int)(_listChartPoints.Count - 0.07 * _listChartPoints.Count);
                }
                if (startRange < 0)
                {
                    startRange = 0;
                }
                if (endRange < 1)
                {
                    endRange = _listChartPoints.Count;
                }

            }

            if (e.RightButton != System.Windows.Input.MouseButtonState.Released)
            {

                startRange = pX;
                endRange = (int)Math.Ceiling(endRange + 0.07 * endRange);

                if (endRange > _listChartPoints.Count)
                {
                    endRange = _listChartPoints.Count;
                }

                // An empty or inverted window also falls back to the final 7 percent of the list.
                if (startRange >= endRange)
                {
                    startRange = (int)(_listChartPoints.Count - 0.07 * _listChartPoints.Count);

                }
                if (startRange < 0)
                {
                    startRange = 0;
                }


            }

            CalculateMinMax();
            BuildChannelToColorMap();
            UpdateChartImage();
        }

        void UpdateChartImage()
        {
            int nChartImageWidth = _writeableBitmapChartImage.PixelWidth;
            int nChartImageHeight = _writeableBitmapChartImage.PixelHeight;

            int nChartSize = 4 * nChartImageWidth * nChartImageHeight;

            if (_tmpBuffer.Length < nChartSize)
            {
                _tmpBuffer = new byte[nChartSize];
            }

            // A flat Y range is widened so the scale is non-zero: 0 becomes -1..1 and 5 becomes
            // 4.5..5.5. For negative values the factors invert the order (-5 gives max -5.5, min
            // -4.5), which the swap below corrects.
            if (YMax == YMin)
            {
                if (YMax == 0)
                {
                    YMax = 1;
                    YMin = -1;
                }
                else
                {
                    YMax *= 1.1;
                    YMin *= 0.9;
                }
            }

            if (YMax < YMin)
            {
                double tmp = YMin;
                YMin = YMax;
                YMax = tmp;
            }

            double xRange = XMax - XMin;
            double yRange = YMax - YMin;

            const float YAXIS_WIDTH = 30;

            #region Draw horizontals at 5,4 lines (half, full)
            // The grid step is a fifth of the Y range, rounded to a mantissa of 1, 2, 3, 5, 7 or
            // 10 times a power of ten. For Y 2..39 the range is 37, a fifth is 7.4, the power is
            // 1, the mantissa is 7 and the step is 7.
            int nBars = 5;
            double pix = yRange / nBars;
            var pp = (float)Math.Floor(Math.Log10(pix));
            var pp10 = (float)Math.Pow(10, pp);
            var pixVal = (int)(pix / pp10 + 0.5);
            if (pixVal > 7) pixVal = 10;
            else if (pixVal > 5) pixVal = 7;
            else if (pixVal > 3) pixVal = 5;
            else if (pixVal > 2) pixVal = 3;
            else if (pixVal > 1) pixVal = 2;
            float minVal = pixVal * pp10;

            // Bounds are snapped outward to whole steps and written back to YMin and YMax so the
            // bound axis shows them: 2..39 becomes 0..42.
            YMin = Math.Floor(YMin / minVal) * minVal;
            YMax = Math.Ceiling(YMax / minVal) * minVal;
            yRange = YMax - YMin;

            double xMult = 0.0;
            double yMult = 0.0;
            // If the image is no wider than the 30-pixel label band, or an axis range is below
            // 1e-6, that scale stays zero and points collapse onto the band edge or the bottom
            // row.
            if (nChartImageWidth > YAXIS_WIDTH)
            {
                xMult = xRange < 0.000001 ? 0 : (nChartImageWidth - YAXIS_WIDTH - 1.0f) / xRange;
                yMult = yRange < 0.000001 ? 0 : (nChartImageHeight - 1) / yRange;
            }
            else
            {
                xMult = 0.0;
                yMult = 0.0;
            }

            // 255 in every byte is opaque white in Pbgra32.
            for (int i = 0; i < nChartSize; i++)
            {
                _tmpBuffer[i] = 255;
            }

            #endregion

            for (int nRangeIdx = startRange; nRangeIdx < endRange; nRangeIdx++)

            {
                // X is offset to the right of the label band, and Y is flipped so larger values
                // sit higher, with YMin on the bottom row.
                int nx = (int)(xMult * (_listChartPoints[nRangeIdx].Point.X - XMin)) + (int)YAXIS_WIDTH;
                int ny = (nChartImageHeight - 1) - (int)(yMult * (_listChartPoints[nRangeIdx].Point.Y - YMin));

                int nStartIdx = 4 * (nx + ny * nChartImageWidth);
                int nColorIdx = GetChannelIdx(_listChartPoints[nRangeIdx]);

                ChannelColorMapItem item = _listChannelColors.FirstOrDefault(o => o.ChannelId == nColorIdx);
                // Points whose channel is unchecked or missing from the map are skipped, which is
                // how the channel filter hides data. Each drawn point is a 2x2 block: itself plus
                // the pixels to the left, above and up-left.
                if (item != null && item.IsActive)
                {
                    if (nStartIdx + 3 < nChartSize)
                    {
                        var clrData = item.Color;
                        _tmpBuffer[nStartIdx] = clrData[0];
                        _tmpBuffer[nStartIdx + 1] = clrData[1];
                        _tmpBuffer[nStartIdx + 2] = clrData[2];
                        _tmpBuffer[nStartIdx + 3] = clrData[3];
                    }
                    nStartIdx = 4 * (nx - 1 + (ny - 1) * nChartImageWidth);
                    // The >= 0 checks stop the up and left neighbours of a top-row point from
                    // indexing before the buffer start.
                    if (nStartIdx + 3 < nChartSize && nStartIdx >= 0)
                    {
                        var clrData = item.Color;
                        _tmpBuffer[nStartIdx] = clrData[0];
                        _tmpBuffer[nStartIdx + 1] = clrData[1];
                        _tmpBuffer[nStartIdx + 2] = clrData[2];
                        _tmpBuffer[nStartIdx + 3] = clrData[3];
                    }
                    nStartIdx = 4 * (nx - 1 + ny * nChartImageWidth);
                    if (nStartIdx + 3 < nChartSize && nStartIdx >= 0)
                    {
                        var clrData = item.Color;
                        _tmpBuffer[nStartIdx] = clrData[0];
                        _tmpBuffer[nStartIdx + 1] = clrData[1];
                        _tmpBuffer[nStartIdx + 2] = clrData[2];
                        _tmpBuffer[nStartIdx + 3] = clrData[3];
                    }
                    nStartIdx = 4 * (nx + (ny - 1) * nChartImageWidth);
                    if (nStartIdx + 3 < nChartSize && nStartIdx >= 0)
                    {
                        var clrData = item.Color;
                        _tmpBuffer[nStartIdx] = clrData[0];
                        _tmpBuffer[nStartIdx + 1] = clrData[1];
                        _tmpBuffer[nStartIdx + 2] = clrData[2];
                        _tmpBuffer[nStartIdx + 3] = clrData[3];
                    }

                }                
            }

            float xdim = nChartImageWidth;
            float ydim = nChartImageHeight;
            float x0 = YAXIS_WIDTH;
            float y0 = 0;

            // Dashed black lines (every third pixel, opaque) mark the left axis at the band edge
            // and the right border.
            for (y0 = 0; y0 < ydim - 3 && x0 < xdim; y0 += 3)
            {
                var indx = 4 * ((int)x0 + (int)y0 * nChartImageWidth);
                _tmpBuffer[indx] = 0;
                _tmpBuffer[indx + 1] = 0;
                _tmpBuffer[indx + 2] = 0;
                _tmpBuffer[indx + 3] = 255;
            }

            x0 = xdim - 1;
            y0 = 0;
            for (y0 = 0; y0 < ydim - 3; y0 += 3)
            {
                var indx = 4 * ((int)x0 + (int)y0 * nChartImageWidth);
                _tmpBuffer[indx] = 0;
                _tmpBuffer[indx + 1] = 0;
                _tmpBuffer[indx + 2] = 0;
                _tmpBuffer[indx + 3] = 255;
            }

            y0 = 0;
            // Horizontal grid lines start at the top row and advance one step in pixels; a
            // 301-pixel image with range 42 and step 7 advances 50 pixels. The yMult check
            // prevents an endless loop when the scale is zero.
            while (y0 < ydim - 1 && yMult > 0)
            {
                x0 = YAXIS_WIDTH;
                for (x0 = YAXIS_WIDTH; x0 < xdim - 1 - 3; x0 += 3)
                {
                    var indx = 4 * ((int)x0 + (int)y0 * nChartImageWidth);
                    _tmpBuffer[indx] = 0;
                    _tmpBuffer[indx + 1] = 0;
                    _tmpBuffer[indx + 2] = 0;
                    _tmpBuffer[indx + 3] = 255;
                }

                y0 += minVal * (float)yMult;
            }

            // Dashed baseline along the bottom row.
            y0 = ydim - 1;
            x0 = YAXIS_WIDTH;
            while (x0 < xdim - 1 - 3)
            {
                var indx = 4 * ((int)x0 + (int)y0 * nChartImageWidth);
                _tmpBuffer[indx] = 0;
                _tmpBuffer[indx + 1] = 0;
                _tmpBuffer[indx + 2] = 0;
                _tmpBuffer[indx + 3] = 255;

                x0 += 3;
            }



            // Grid and points are copied to the bitmap first; the labels below are written
            // straight into it over the left band.
            _writeableBitmapChartImage.WritePixels(new Int32Rect(0, 0, nChartImageWidth, nChartImageHeight), _tmpBuffer, nChartImageWidth * 4, 0, 0);

            #region Write horizontal Y-axis values
            int ind = 0;
            // Labels run from YMax down in grid steps, spaced height/nBars pixels apart from the
            // top; range 42 with step 7 gives six intervals.
            nBars = (int)Math.Round(yRange / minVal);

            for (double y = YMax; y >= YMin; y -= minVal)
            {
                string str;
                // Decimal places shrink with the range: none above 10, one above 1, otherwise two.
                if (yRange > 10.0)
                {
                    str = string.Format("{0:F0}", y);
                }
                else if (yRange > 1.0)
                {
                    str = string.Format("{0:F1}", y);
                }
                else
                {
                    str = string.Format("{0:F2}", y);
                }

                TextPixels textData = GetDrawTextPixels(str);
                // Label size is clipped to the image, and posY centres each label on its row but
                // clamps it inside the bitmap so the top and bottom labels stay whole.
                int colWidth = nChartImageWidth < textData.width ? nChartImageWidth : textData.width;
                int rowHeight = nChartImageHeight < textData.height ? nChartImageHeight : textData.height;

                Int32Rect src = new Int32Rect(0, 0, colWidth, rowHeight);
                int posY = Math.Min(Math.Max(ind - rowHeight / 2, 0), nChartImageHeight - rowHeight);
                _writeableBitmapChartImage.WritePixels(src, textData.pixels, colWidth * 4, 0, posY);

                ind += nChartImageHeight / nBars;
            }
            #endregion
        }

        /// <summary>
        /// Pbgra32 bytes of one rendered label, together with its pixel size.
        /// </summary>
        class TextPixels
        {
            public byte[] pixels { get; private set; }
            public int height { get; private set; }
            public int width { get; private set; }

            public TextPixels(byte[] pixels, int height, int width)
            {
                this.pixels = pixels;
                this.height = height;
                this.width = width;
            }
        }

        /// <summary>
        /// Renders text in 12-point Verdana with en-US formatting to an off-screen bitmap and
        /// returns its raw pixels for blitting.
        /// </summary>
        TextPixels GetDrawTextPixels(string text)
        {
            var drawingVisual = new DrawingVisual();
            var culture = CultureInfo.GetCultureInfo("en-us");
            var formattedText = new FormattedText(text, culture, FlowDirection.LeftToRight, new Typeface("Verdana"), 12, Brushes.Black, 1.0);
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawText(formattedText, new Point(0, 0));
            }

            // We need to offset this by at least 1 for some reason.
            var myBitmap = new RenderTargetBitmap((Int32)(formattedText.Width + 1), (Int32)(formattedText.Height + 2), 96, 96, PixelFormats.Pbgra32);
            RenderOptions.SetCachingHint(myBitmap, CachingHint.Cache);
            RenderOptions.SetClearTypeHint(myBitmap, ClearTypeHint.Enabled);
            RenderOptions.SetBitmapScalingMode(myBitmap, BitmapScalingMode.LowQuality);
            myBitmap.Render(drawingVisual);
            myBitmap.Freeze();

            // At 96 dpi the bitmap's Width and Height in device-independent units equal its pixel
            // size, which these casts rely on.
            var height = (int)myBitmap.Height;
            var width = (int)myBitmap.Width;
            var stride = width * 4;
            var bytePixels = new byte[width * height * 4];
            myBitmap.CopyPixels(bytePixels, stride, 0);
            return new TextPixels(bytePixels, height, width);
        }

        /// <summary>
        /// Set chart parameters
        /// </summary>
        /// <param name="aChartData"></param>
        internal void SetChartData(ChartData aChartData)
        {
            // Captions are set before the points because CalculateMinMax reads LabelXCaption to
            // choose the displayed X range.
            Title = aChartData.Title;
            LabelXCaption = aChartData.LabelX;
            LabelYCaption = aChartData.LabelY;

            SetChartPoints(aChartData.Values);
        }
    }

    /// <summary>
    /// Formats an axis value as its nearest multiple of step, with as many decimals as the step
    /// has.
    /// </summary>
    public class RoundingValueConverter : IValueConverter
    {
        private double step;
        private string format =  "D";

        public RoundingValueConverter(double aStep)
        {
            SetStep(aStep);
        }

        public void SetStep(double aStep)
        {
            step = aStep;

            // The decimal count comes from the invariant text of the step, so 0.001 gives "F3". A
            // whole-number step leaves the previous format, which is "D" at first.
            string[] strArr = aStep.ToString(CultureInfo.InvariantCulture).Split('.');
            if (strArr.Length > 1)
            {
                format = "F" + strArr[1].Length.ToString();
            }
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed double. Math.Round uses banker's rounding at midpoints:
            // 12.3456 with step 0.01 gives 12.35, shown as "12.35". Results that land on a whole
            // number use plain ToString, so 12.0 shows as "12".
            var val = step * Math.Round((double)value / step);

            if (val%1 != 0)
            {
                return val.ToString(format);
            }
            else
            {
                return val.ToString();
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
