/*
 * Hosts content whose position along one axis is the size of the template's Part_EmptyRect
 * rectangle, set at a fraction of the free travel on load and template application and shifted by
 * callers through Move. Move marks the position as manual by setting the fraction to -1, after
 * which automatic placement leaves it alone. A shared static list and flag let a hoster that
 * becomes visible start a delayed pass over visible vertical hosters. That pass measures their
 * content in screen coordinates and, when any two overlap, pushes each overlapping pair apart near
 * the bottom of their hosts. ContentLength changes clamp the rectangle so the content stays inside
 * the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace selleVik.WpfToolkits.Controls
{
    public partial class ThumbHoster : ContentControl, IDisposable
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(ThumbHoster), new PropertyMetadata(Orientation.Vertical));
        public static readonly DependencyProperty ContentLengthProperty =
            DependencyProperty.Register(nameof(ContentLength), typeof(double), typeof(ThumbHoster), new PropertyMetadata(100d, ContentLengthPropertyChanged));

        /// <summary>
        /// Shared by every hoster; DelayToResetLocation reads it, and Unloaded and Dispose remove
        /// the instance from it.
        /// </summary>
        static List<ThumbHoster> _hosterlist = new List<ThumbHoster>();

        Rectangle _emptyRect;

        static void ContentLengthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clamps the offset so the content still fits: ActualHeight 400, new ContentLength 150
            // and rect 300 give min(250, 300) = 250; a negative result becomes 0.
            if (d is ThumbHoster hh && hh._emptyRect != null)
            {
                double delta = (double)e.NewValue - (double)e.OldValue;

                if (hh.Orientation == Orientation.Vertical)
                {
                    hh._emptyRect.Height = Math.Min(hh.ActualHeight - hh.ContentLength, hh._emptyRect.Height).SubLimitZero();
                }
                else
                {
                    hh._emptyRect.Width = Math.Min(hh.ActualWidth - hh.ContentLength, hh._emptyRect.Width).SubLimitZero();
                }

            }
        }
        static ThumbHoster()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ThumbHoster), new FrameworkPropertyMetadata(typeof(ThumbHoster)));
        }

        /// <summary>
        /// Fraction of the free travel used by InitRect; Move sets it to -1.
        /// </summary>
        double _rectPercent = 0.5;
        public ThumbHoster()
        {
            this.SizeChanged += ThumbHoster_SizeChanged;
            this.Loaded += ThumbHoster_Loaded;
            this.Unloaded += ThumbHoster_Unloaded;
            this.IsVisibleChanged += ThumbHoster_IsVisibleChanged;
            // Turns off stylus press-and-hold here, so a held touch is not turned into a
            // right-click.
            Stylus.SetIsPressAndHoldEnabled(this, false);
        }

        public void Dispose()
        {
            this.SizeChanged -= ThumbHoster_SizeChanged;
            this.Loaded -= ThumbHoster_Loaded;
            this.Unloaded -= ThumbHoster_Unloaded;
            if (_hosterlist.Contains(this))
            {
                _hosterlist.Remove(this);
            }
            this.DisposeExt();
        }

        /// <summary>
        /// Process-wide guard: while true, DelayToResetLocation calls from any hoster return at
        /// once, so one pass runs at a time.
        /// </summary>
        public static bool PerpareToResetLocation { get; private set; } = false;

        private void ThumbHoster_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_hosterlist.Contains(this))
            {
                _hosterlist.Remove(this);
            }
        }

        private void InitRect()
        {
            // A negative fraction means Move placed the content, so load and template application
            // keep it where it is.
            if (RectPercent < 0)
            {
                return;
            }
            if (_emptyRect != null)
            {

                if (Orientation == Orientation.Vertical)
                {
                    if (double.IsNaN(ActualHeight))
                    {
                        return;
                    }
                    // Example: ActualHeight 500, ContentLength 100 and fraction 0.5 give 200.
                    _emptyRect.Height = Math.Max(0, (ActualHeight - ContentLength) * _rectPercent);
                }
                else
                {
                    if (double.IsNaN(ActualWidth))
                    {
                        return;
                    }
                    _emptyRect.Width = Math.Max(0, (ActualWidth - ContentLength) * _rectPercent);
                }
            }
        }

        private void ThumbHoster_Loaded(object sender, RoutedEventArgs e)
        {
            InitRect();
        }

        private void ThumbHoster_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A hoster that becomes visible schedules an overlap check, since its content may now
            // cover another's.
            if ((bool)e.NewValue)
            { Mutex(); }

        }

        /// <summary>
        /// Places the content so its far edge is dis from the control's end: height 800,
        /// ContentLength 100, dis 100 gives 600. A negative dis counts as 0 and the rectangle is
        /// never shorter than 10.
        /// </summary>
        private void SetEndDistance(double dis)
        {
            double d = Math.Max(0, dis);
            if (Orientation == Orientation.Vertical)
            {
                _emptyRect.Height = Math.Max(10, this.ActualHeight - d - ContentLength);
            }
            else
            {
                _emptyRect.Width = Math.Max(10, this.ActualWidth - d - ContentLength);
            }
        }

        public async Task DelayToResetLocation(int delay)
        {
            if (PerpareToResetLocation)
            {
                return;
            }
            // Set before the delay so calls made during the wait are dropped; the finally clears
            // it after the pass, early return included.
            PerpareToResetLocation = true;
            await Task.Delay(delay);
            try
            {
                // Only visible vertical hosters with a template rectangle take part, ordered by
                // fraction, so hosters moved by hand (-1) come first.
                var orderedlist = _hosterlist.FindAll(h => h.IsVisible && h.Orientation == Orientation.Vertical && h._emptyRect != null).OrderBy(h => h.RectPercent).ToList();
                Dictionary<ThumbHoster, Rect> map = new Dictionary<ThumbHoster, Rect>();
                foreach (var item in orderedlist.ToArray())
                {
                    try
                    {
                        // Hosters that are too narrow, or whose content is too short or NaN, are
                        // left out of the check.
                        if (item.ActualWidth <= 3 || double.IsNaN(item.ActualWidth))
                        {
                            orderedlist.Remove(item);
                            continue;
                        }
                        if (item.ContentLength <= 3 || double.IsNaN(item.ContentLength))
                        {
                            orderedlist.Remove(item);
                            continue;
                        }
                        // PointToScreen throws when the element is not connected to a presentation
                        // source. The catch then leaves that hoster out of the map and the list.
                        var pt = item.PointToScreen(new Point(1, 1));
                        // Screen-space box of the content, just below the rectangle's rendered
                        // height and 3 units smaller on each axis than host width and content
                        // length.
                        Rect r = new Rect(pt.X, pt.Y + item._emptyRect.ActualHeight, item.ActualWidth - 3, item.ContentLength - 3);
                        map[item] = r;
                    }
                    catch
                    {
                        orderedlist.Remove(item);
                    }
                }

                // The first pass only asks whether any pair overlaps; with none, nothing moves.
                bool isNeedSort = false;
                for (int i = 0; i < orderedlist.Count; i++)
                {
                    for (int j = i + 1; j < orderedlist.Count; j++)
                    {
                        if (map[orderedlist[i]].IntersectsWith(map[orderedlist[j]]))
                        {
                            isNeedSort = true;
                            break;
                        }
                    }
                    if (isNeedSort)
                    {
                        break;
                    }
                }
                if (isNeedSort == false)
                {
                    map.Clear();
                    orderedlist.Clear();
                    return;
                }


                for (int i = 0; i < orderedlist.Count; i++)
                {
                    for (int j = i + 1; j < orderedlist.Count; j++)
                    {
                        if (map[orderedlist[i]].IntersectsWith(map[orderedlist[j]]))
                        {
                            // The pair member with the smaller fraction goes higher: the other
                            // ends 100 from the bottom, this one 200 plus the other's
                            // ContentLength, leaving a 100-unit gap. Overlap is judged from boxes
                            // measured before any move in this loop.
                            if (orderedlist[i].RectPercent < orderedlist[j].RectPercent)
                            {
                                orderedlist[j].SetEndDistance(100);
                                orderedlist[i].SetEndDistance(200 + orderedlist[j].ContentLength);
                            }
                            else
                            {
                                orderedlist[j].SetEndDistance(200 + orderedlist[i].ContentLength);
                                orderedlist[i].SetEndDistance(100);
                            }
                        }
                    }
                }
                map.Clear();
                orderedlist.Clear();
            }
            finally
            {
                PerpareToResetLocation = false;
            }
        }

        public double ContentLength
        {
            get => (double)GetValue(ContentLengthProperty);
            set => SetValue(ContentLengthProperty, value);
        }
        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }
        public void Mutex()
        {
            // The task is not awaited, so this returns at once and the pass runs after a 100 ms
            // delay.
            DelayToResetLocation(100).ConfigureAwait(false);
        }

        public double RectPercent
        {
            get => _rectPercent;
        }

        public void Move(double x, double y)
        {
            if (_emptyRect != null)
            {
                if (Orientation == Orientation.Vertical)
                {
                    // Adds the delta for the active axis only and clamps to 0 through ActualHeight
                    // − ContentLength floored at 0; rect 50 and y −80 give 0.
                    double h = _emptyRect.Height + y;
                    h = Math.Max(0, h);
                    h = Math.Min(SubLimitZero(ActualHeight, ContentLength), h);
                    _emptyRect.Height = h;
                }
                else
                {
                    double w = _emptyRect.Width + x;
                    w = Math.Max(0, w);
                    w = Math.Min(SubLimitZero(ActualWidth, ContentLength), w);
                    _emptyRect.Width = w;
                }
                _rectPercent = -1;

            }
        }

        /// <summary>
        /// Difference floored at 0: (400, 150) gives 250, (100, 150) gives 0.
        /// </summary>
        double SubLimitZero(double d1, double d2)
        {
            if (d1 > d2)
            {
                return d1 - d2;
            }
            return 0;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (Template != null)
            {
                _emptyRect = Template.FindName("Part_EmptyRect", this) as Rectangle;
                InitRect();
            }
            else
            {
                _emptyRect = null;
            }
        }
    }

    static class DoubleExt
    {
        /// <summary>
        /// Returns the value when positive and 0 otherwise, NaN included, since NaN &gt; 0 is
        /// false.
        /// </summary>
        public static double SubLimitZero(this double d1)
        {
            if (d1 > 0)
            {
                return d1;
            }
            return 0;
        }
    }
}
