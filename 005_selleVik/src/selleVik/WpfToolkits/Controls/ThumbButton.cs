/*
 * Turns a templated content control into a draggable button. Pressing on the template's Part_Bg
 * border and moving at least 5 units drags the content by resizing the Part_EmptyRect rectangle. A
 * press released before that raises Button.ClickEvent and runs Command. The rectangle's Height is
 * used when Orientation is Vertical and its Width otherwise, kept between 0 and the control's
 * length minus ContentHeight or ContentWidth. The template hooks find both parts and attach mouse
 * and touch handlers, while Loaded and SizeChanged place and rescale the rectangle. The fields
 * state and _deviceId are shared by all six input handlers so one pointer at a time owns a
 * gesture.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace selleVik.WpfToolkits.Controls
{
    public class ThumbButton : ContentControl, ICommandSource
    {
        public static readonly DependencyProperty OrientationProperty =
           DependencyProperty.Register("Orientation", typeof(Orientation), typeof(ThumbButton), new PropertyMetadata(Orientation.Vertical));
        /// <summary>
        /// ContentWidth and ContentHeight are the dragged content's length on each axis; the
        /// control's size minus them is the rectangle's travel, e.g. 300 high minus 50 leaves 0 to
        /// 250.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth", typeof(double), typeof(ThumbButton), new PropertyMetadata(50d));
        public static readonly DependencyProperty ContentHeightProperty =
          DependencyProperty.Register("ContentHeight", typeof(double), typeof(ThumbButton), new PropertyMetadata(50d));

        /// <summary>
        /// _mouseDownAt decides the 5-unit click threshold; _mouseMoveAt is the last seen position,
        /// from which each drag step's delta is taken.
        /// </summary>
        Point _mouseDownAt;
        Point _mouseMoveAt;

        /// <summary>
        /// Template parts, null until a template supplying them is applied; the rectangle's size is
        /// the content offset and the border receives the input.
        /// </summary>
        Rectangle _emptyRect;
        Border _bg;
        static ThumbButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ThumbButton), new FrameworkPropertyMetadata(typeof(ThumbButton)));

        }

        int state = 0;
        //0,1,2分别表示什么都没有,点下了,移动了
        int _deviceId = -1;

        /// <summary>
        /// Fraction of the travel InitRect gives the rectangle; nothing in this class changes it,
        /// so the content starts centred.
        /// </summary>
        double _rectPercent = 0.5;

        public ThumbButton()
        {
            this.SizeChanged += ThumbButton_SizeChanged;
            this.Loaded += ThumbButton_Loaded;
        }

        private void ThumbButton_Loaded(object sender, RoutedEventArgs e)
        {
            InitRect();
            // Unsubscribing limits the initial placement to the first load, so a later reload
            // keeps the dragged position.
            this.Loaded -= ThumbButton_Loaded;
        }

        private void ThumbButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_emptyRect != null)
            {
                if (Orientation == Orientation.Vertical)
                {
                    // When the old size left no travel there is no offset to scale, so the
                    // rectangle is centred in the new travel.
                    if (e.PreviousSize.Height <= ContentHeight)
                    {
                        _emptyRect.Height = Math.Max(0, (e.NewSize.Height - ContentHeight) / 2d);
                    }
                    else
                    {
                        // Otherwise the offset keeps its share of the travel: rect 100, old height
                        // 300, ContentHeight 50, new height 550 gives 100 × 500 / 250 = 200.
                        _emptyRect.Height = Math.Max(0, _emptyRect.Height * (e.NewSize.Height - ContentHeight) / (e.PreviousSize.Height - ContentHeight));

                    }
                }
                else
                {
                    if (e.PreviousSize.Width <= ContentWidth)
                    {
                        _emptyRect.Width = Math.Max(0, (e.NewSize.Width - ContentWidth) / 2d);
                    }
                    else
                    {
                        _emptyRect.Width = Math.Max(0, _emptyRect.Width * (e.NewSize.Width - ContentWidth) / (e.PreviousSize.Width - ContentWidth));

                    }
                }
            }
        }

        public double RectPercent
        {
            get => _rectPercent;
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value);
        }
        public double ContentWidth
        {
            get => (double)GetValue(ContentWidthProperty); set => SetValue(ContentWidthProperty, value);
        }
        public double ContentHeight
        {
            get => (double)GetValue(ContentHeightProperty); set => SetValue(ContentHeightProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Detaches handlers from the previous template's border before _bg is replaced, so the
            // old border stops driving this control.
            UninitDrag();
            if (Template != null)
            {
                // Parts are found by name; a template without Part_Bg leaves no input handlers
                // attached.
                _emptyRect = Template.FindName("Part_EmptyRect", this) as Rectangle;
                _bg = Template.FindName("Part_Bg", this) as Border;
                InitDrag();

            }
            else
            {
                _emptyRect = null;
            }
        }

        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            base.OnTemplateChanged(oldTemplate, newTemplate);
            UninitDrag();
            if (Template != null)
            {
                _emptyRect = Template.FindName("Part_EmptyRect", this) as Rectangle;
                _bg = Template.FindName("Part_Bg", this) as Border;
                InitDrag();
                // Unlike OnApplyTemplate, this path also re-places the rectangle at _rectPercent
                // of the travel.
                InitRect();
            }
            else
            {
                _emptyRect = null;
            }
        }

        private void InitRect()
        {
            if (_emptyRect != null)
            {
                if (Orientation == Orientation.Vertical)
                {
                    if (double.IsNaN(ActualHeight))
                    {
                        return;
                    }
                    // Example: ActualHeight 300, ContentHeight 50 and fraction 0.5 give 125; a
                    // control shorter than its content gives 0.
                    _emptyRect.Height = Math.Max(0, (ActualHeight - ContentHeight) * _rectPercent);
                }
                else
                {
                    if (double.IsNaN(ActualWidth))
                    {
                        return;
                    }
                    _emptyRect.Width = Math.Max(0, (ActualWidth - ContentWidth) * _rectPercent);
                }
            }
        }

        private void InitDrag()
        {
            if (_bg != null)
            {
                // Detaching first keeps a repeated call from subscribing each handler twice.
                UninitDrag();
                _bg.MouseDown += _bg_MouseDown;
                _bg.MouseMove += _bg_MouseMove;
                _bg.MouseUp += _bg_MouseUp;
                _bg.TouchDown += _bg_TouchDown;
                _bg.TouchMove += _bg_TouchMove;
                _bg.TouchUp += _bg_TouchUp;
            }
        }

        private void UninitDrag()
        {
            if (_bg != null)
            {
                _bg.MouseDown -= _bg_MouseDown;
                _bg.MouseMove -= _bg_MouseMove;
                _bg.MouseUp -= _bg_MouseUp;
                _bg.TouchDown -= _bg_TouchDown;
                _bg.TouchMove -= _bg_TouchMove;
                _bg.TouchUp -= _bg_TouchUp;

            }
        }

        private void _bg_TouchUp(object sender, TouchEventArgs e)
        {
            if (_deviceId != e.TouchDevice.Id)
            {
                return;
            }
            if (state == 1)
            {
                //出发点击事件
                RoutedEventArgs arg = new RoutedEventArgs(Button.ClickEvent, this);
                RaiseEvent(arg);
                // A handler that marks the click Handled suppresses the command. Nothing is raised
                // when state is 2, so a drag never counts as a click.
                if (arg.Handled == false && Command != null)
                {
                    Command.Execute(CommandParameter);
                }
            }
            // Resetting and releasing capture lets the next press, from any device, start a new
            // gesture.
            state = 0;
            _deviceId = -1;
            _bg.ReleaseTouchCapture(e.TouchDevice);
        }

        private void _bg_TouchMove(object sender, TouchEventArgs e)
        {
            if (_deviceId != e.TouchDevice.Id)
            {
                return;
            }
            var p = e.GetTouchPoint(this).Position;
            if (state == 1)
            {
                // Until the pointer is 5 units from the press point the gesture may still be a
                // click; crossing that makes it a drag, though this event itself moves nothing.
                if ((_mouseDownAt - p).Length >= 5)
                {
                    state = 2;
                }

            }
            else
            {
                if (Orientation == Orientation.Vertical)
                {
                    // Adds the delta since the last event and clamps it: rect 100, last Y 40, new
                    // Y 55 gives 115, capped at ActualHeight − ContentHeight.
                    double h = _emptyRect.Height + p.Y - _mouseMoveAt.Y;
                    h = Math.Max(0, h);
                    h = Math.Min(ActualHeight - ContentHeight, h);
                    _emptyRect.Height = h;
                }
                else
                {
                    double w = _emptyRect.Width + p.X - _mouseMoveAt.X;
                    w = Math.Max(0, w);
                    w = Math.Min(ActualWidth - ContentWidth, w);
                    _emptyRect.Width = w;
                }


            }
            // Updated in every state, so the first drag step measures from the point that crossed
            // the threshold, not from the press.
            _mouseMoveAt = p;
        }

        private void _bg_TouchDown(object sender, TouchEventArgs e)
        {
            // A gesture already in progress, from touch or mouse, blocks a new touch.
            if (_deviceId != -1)
            {
                return;
            }
            state = 1;
            _deviceId = e.TouchDevice.Id;
            _mouseDownAt = e.GetTouchPoint(this).Position;
            _mouseMoveAt = _mouseDownAt;
            // Capture keeps move and up events reaching the border after the finger leaves it.
            _bg.CaptureTouch(e.TouchDevice);


        }

        private void _bg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Mouse events promoted from stylus or touch carry a StylusDevice and are skipped,
            // since the touch handlers already process that input.
            if (e.StylusDevice != null || _deviceId != 0)
            {
                return;
            }

            if (state == 1)
            {
                //出发点击事件
                RoutedEventArgs arg = new RoutedEventArgs(Button.ClickEvent, this);
                RaiseEvent(arg);
                if (arg.Handled == false && Command != null)
                {
                    Command.Execute(CommandParameter);
                }
            }
            state = 0;
            _deviceId = -1;
            _bg.ReleaseMouseCapture();
        }

        private void _bg_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null || _deviceId != 0)
            {
                return;
            }
            // Moves with the left button up are ignored, so hovering doesn't drag.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var p = e.GetPosition(this);
            if (state == 1)
            {
                if ((_mouseDownAt - p).Length >= 5)
                {
                    state = 2;
                }

            }
            else
            {
                if (Orientation == Orientation.Vertical)
                {
                    double h = _emptyRect.Height + p.Y - _mouseMoveAt.Y;
                    h = Math.Max(0, h);
                    h = Math.Min(ActualHeight - ContentHeight, h);
                    _emptyRect.Height = h;
                }
                else
                {
                    double w = _emptyRect.Width + p.X - _mouseMoveAt.X;
                    w = Math.Max(0, w);
                    w = Math.Min(ActualWidth - ContentWidth, w);
                    _emptyRect.Width = w;
                }
            }
            _mouseMoveAt = p;

        }

        private void _bg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null || _deviceId != -1)
            {
                return;
            }
            // A nonzero state with no owning device is cleared and this press discarded.
            if (state != 0)
            {
                state = 0;
                return;
            }
            state = 1;
            _deviceId = 0;
            _mouseDownAt = e.GetPosition(this);
            _mouseMoveAt = _mouseDownAt;
            // Mouse capture keeps move and up events arriving outside the border, so the release
            // always resets the gesture.
            _bg.CaptureMouse();
        }

        #region ICommandSource 接口实现

        /// <summary>
        /// Command and CommandParameter are read by both release handlers when the click is not
        /// handled.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ThumbButton), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ThumbButton), new PropertyMetadata(null));
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(ThumbButton), new PropertyMetadata(null));
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value);
        }

        public IInputElement CommandTarget
        {
            get => (IInputElement)GetValue(CommandTargetProperty); set => SetValue(CommandTargetProperty, value);
        }



        #endregion
    }
}
