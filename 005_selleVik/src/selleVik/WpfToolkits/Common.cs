/*
 * Static WPF helpers for tearing down elements, clearing event subscribers and automation peers,
 * and converting loosely typed values; no state is shared between calls. DisposeExt strips
 * bindings, commands, input bindings, resources, input captures and many local property values
 * from an element. It then recurses into a Panel's children or a Decorator's Child, calling
 * Dispose instead on any child that implements IDisposable. All the value converters follow one
 * path: return the object unchanged when its runtime type is exactly T; otherwise format it as an
 * invariant string and parse it with T's TypeDescriptor converter. They differ only in how they
 * treat null, DBNull and failure.
 */
namespace selleVik.WpfToolkits
{
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;


public static class Common
{
    /// <summary>
    /// 释放资源
    /// </summary>
    /// <param name="elem"></param>
    public static void DisposeExt(this FrameworkElement elem)
    {
        // A null element returns quietly, so callers may pass an element that is absent.
        if (elem is null)
            return;

        //清除绑定
        BindingOperations.ClearAllBindings(elem);

        //取消命令绑定
        elem.CommandBindings.Clear();
        //清除按键触发
        elem.InputBindings.Clear();

        //清除资源
        elem.Resources.Clear();
        //取消对鼠标的捕捉
        if (elem.IsMouseCaptured) elem.ReleaseMouseCapture();

        //取消对笔的捕捉
        if (elem.IsStylusCaptured) elem.ReleaseStylusCapture();

        //取消对触屏的捕捉
        elem.ReleaseAllTouchCaptures();

        //清除
        elem.ClearValue(FrameworkElement.DataContextProperty);
        // ClearValue removes only the locally set value, so each property falls back to its
        // styled, inherited or default value rather than being forced to empty.
        elem.ClearValue(FrameworkElement.StyleProperty);
        elem.ClearValue(FrameworkElement.MarginProperty);
        elem.ClearValue(FrameworkElement.WidthProperty);
        elem.ClearValue(FrameworkElement.HeightProperty);
        elem.ClearValue(FrameworkElement.MaxWidthProperty);
        elem.ClearValue(FrameworkElement.MinWidthProperty);
        elem.ClearValue(FrameworkElement.MaxHeightProperty);
        elem.ClearValue(FrameworkElement.MinHeightProperty);
        elem.ClearValue(FrameworkElement.VisibilityProperty);
        elem.ClearValue(FrameworkElement.RenderTransformProperty);
        elem.ClearValue(FrameworkElement.LayoutTransformProperty);
        elem.ClearValue(FrameworkElement.RenderTransformOriginProperty);
        elem.ClearValue(FrameworkElement.HorizontalAlignmentProperty);
        elem.ClearValue(FrameworkElement.VerticalAlignmentProperty);
        elem.ClearValue(FrameworkElement.OpacityProperty);
        elem.ClearValue(FrameworkElement.NameProperty);
        // DependencyObject.ClearValue accepts any dependency property, so clearing a property the
        // element never set, such as Background on a non-Control, simply finds no local value to
        // remove.
        elem.ClearValue(Control.BackgroundProperty);
        // 定位属性
        elem.ClearValue(Panel.ZIndexProperty);
        // The attached layout values that a parent Grid, Canvas or DockPanel read are cleared too,
        // so the element carries no position from its old container.
        elem.ClearValue(Grid.RowProperty);
        elem.ClearValue(Grid.RowSpanProperty);
        elem.ClearValue(Grid.ColumnProperty);
        elem.ClearValue(Grid.ColumnSpanProperty);
        elem.ClearValue(Canvas.LeftProperty);
        elem.ClearValue(Canvas.TopProperty);
        elem.ClearValue(Canvas.BottomProperty);
        elem.ClearValue(Canvas.RightProperty);
        elem.ClearValue(DockPanel.DockProperty);

        // These type branches are exclusive, so a Control never reaches the Panel, TextBlock or
        // Decorator branches. Its Content is only unset here and is not disposed or recursed into.
        if (elem is Control)
        {
            elem.ClearValue(Control.TemplateProperty);
            elem.ClearValue(Control.FontFamilyProperty);
            elem.ClearValue(Control.FontSizeProperty);

            if (elem is ContentControl)
            {
                elem.ClearValue(ContentControl.ContentProperty);
                elem.ClearValue(Control.PaddingProperty);
                elem.ClearValue(ContentControl.ContentTemplateProperty);
                elem.ClearValue(ContentControl.ContentStringFormatProperty);
                elem.ClearValue(Control.HorizontalContentAlignmentProperty);
                elem.ClearValue(Control.VerticalContentAlignmentProperty);

                // ButtonBase and HeaderedContentControl properties are cleared on every
                // ContentControl. On types that do not use them there is no local value, so
                // nothing changes.
                elem.ClearValue(System.Windows.Controls.Primitives.ButtonBase.CommandParameterProperty);
                elem.ClearValue(System.Windows.Controls.Primitives.ButtonBase.CommandProperty);
                elem.ClearValue(System.Windows.Controls.Primitives.ButtonBase.CommandTargetProperty);

                elem.ClearValue(HeaderedContentControl.HeaderProperty);
                elem.ClearValue(HeaderedContentControl.HeaderTemplateProperty);
                elem.ClearValue(HeaderedContentControl.HeaderStringFormatProperty);
            }

            if (elem is ItemsControl)
            {
                elem.ClearValue(ItemsControl.GroupStyleSelectorProperty);
                elem.ClearValue(ItemsControl.ItemContainerStyleProperty);
                elem.ClearValue(ItemsControl.ItemContainerStyleSelectorProperty);
                elem.ClearValue(ItemsControl.ItemsPanelProperty);
                elem.ClearValue(ItemsControl.ItemStringFormatProperty);
                elem.ClearValue(ItemsControl.ItemTemplateProperty);
                elem.ClearValue(ItemsControl.ItemTemplateSelectorProperty);
                // Items.Clear throws while ItemsSource is in use, which is why it is wrapped.
                // ItemsSource is then cleared separately, so an ItemsControl filled either way
                // ends up without its items.
                try { (elem as ItemsControl).Items.Clear(); } catch { }
                try { elem.ClearValue(ItemsControl.ItemsSourceProperty); } catch { }
            }
        }
        else if (elem is Panel)
        {
            //清除子元素
            if (elem is Grid)
            {
                // Grid row and column definitions are removed before the children are handled,
                // along with the local ShowGridLines value.
                Grid griElem = elem as Grid;
                griElem.RowDefinitions.Clear();
                griElem.ColumnDefinitions.Clear();
                griElem.ClearValue(Grid.ShowGridLinesProperty);
            }

            var panel = elem as Panel;
            // Each child is either disposed, when it implements IDisposable, or torn down
            // recursively, never both. A child that is neither is left as it is, but is still
            // detached by the Clear that follows.
            foreach (var item in panel.Children)
            {
                if (item is IDisposable)
                    (item as IDisposable).Dispose();
                else if (item is FrameworkElement)
                    DisposeExt(item as FrameworkElement);
            }
            // Children are removed only after every one has been visited, so the loop still sees
            // the full collection.
            panel.Children.Clear();
        }
        else if (elem is TextBlock)
        {
            // TextBlock keeps its own font, text and padding properties, so they are cleared here
            // instead of in the Control branch.
            elem.ClearValue(TextBlock.FontFamilyProperty);
            elem.ClearValue(TextBlock.FontSizeProperty);
            elem.ClearValue(TextBlock.ForegroundProperty);
            elem.ClearValue(TextBlock.PaddingProperty);
            elem.ClearValue(TextBlock.TextProperty);
            elem.ClearValue(TextBlock.TextTrimmingProperty);
            elem.ClearValue(TextBlock.TextWrappingProperty);
        }
        else if (elem is Decorator)
        {
            var decorator = elem as Decorator;
            // Border brush and thickness are cleared on any Decorator. The Child is then disposed
            // or recursed into in the same way as Panel children.
            elem.ClearValue(Border.BorderBrushProperty);
            elem.ClearValue(Border.BorderThicknessProperty);
            //清除子元素
            if (decorator.Child != null)
            {
                if (decorator.Child is IDisposable)
                    (decorator.Child as IDisposable).Dispose();
                else if (decorator.Child is FrameworkElement)
                    DisposeExt(decorator.Child as FrameworkElement);
            }
        }
    }

    /// <summary>
    /// 清除对象内绑定的事件，参考网页：https://msdn.microsoft.com/en-us/library/aa970850%28v=vs.110%29.aspx
    /// </summary>
    /// <param name="obj"></param>
    public static void ClearEvent(this object obj, string eName = null)
    {
        // A null object returns at once, and any reflection failure is swallowed, so fields
        // cleared before an exception stay cleared.
        if (obj is null)
            return;

        try
        {
            // Every instance event is listed, public or not. When eName is null or whitespace, all
            // of them are targeted; otherwise only events whose name matches exactly.
            var events = obj.GetType().GetEvents(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (events is null || events.Length < 1)
                return;

            foreach (var item in events)
            {
                if (string.IsNullOrWhiteSpace(eName) || item.Name == eName)
                {
                    // Field-like events keep their delegate in a field named after the event, and
                    // setting that field to null drops every subscriber. The lookup uses
                    // DeclaringType because private fields of a base class are not found through
                    // the derived type. Events with custom accessors, including WPF routed events,
                    // have no such field, so they are skipped.
                    var field = item.DeclaringType.GetField(item.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null)
                        field.SetValue(obj, null);
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// 释放AutomationPeer
    /// </summary>
    /// <param name="peer"></param>
    public static void ReleasePeer(this AutomationPeer peer)
    {
        // The peer must be non-null, since GetChildren is called on it directly. Children are
        // released depth first, before their own parent's list is cleared.
        var peerLst = peer.GetChildren();
        if (peerLst == null || peerLst.Count == 0)
            return;

        for (int i = 0; i < peerLst.Count; i++)
        {
            if (peerLst[i] != null)
                ReleasePeer(peerLst[i]);
        }

        peerLst.Clear();
        // Resetting the cache makes the peer rebuild its children the next time they are
        // requested.
        peer.ResetChildrenCache();
    }

    #region Value

    /// <summary>
    /// 不安全转换，失败时将抛出异常
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static T ToTypeValue<T>(object obj)
    {
        // Both null and DBNull give default(T), so ToTypeValue<int>(DBNull.Value) returns 0
        // without throwing.
        if (obj != null && obj != DBNull.Value)
        {
            // Only an exact type match is returned directly. A boxed int requested as long goes
            // through the converter: 5 becomes "5", and Int64Converter parses it to 5L.
            if (obj.GetType() == typeof(T))
                return (T)obj;
            else
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
                // Formatting and parsing both use the invariant culture, so a double 1.5
                // round-trips as "1.5" whatever the thread culture is. An unparsable string such
                // as "abc" for int throws out of this method.
                return (T)tc.ConvertFromInvariantString(Convert.ToString(obj, CultureInfo.InvariantCulture));
            }
        }
        else
            return default(T);
    }

    /// <summary>
    /// 尝试转换，异常时返回失败标记
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <param name="ret"></param>
    /// <returns></returns>
    public static bool TryToTypeValue<T>(object obj, out T ret)
    {
        // Because the one-argument ToTypeValue does not throw on null, a null input returns true
        // with default(T). Only a conversion exception yields false.
        try
        {
            ret = ToTypeValue<T>(obj);
            return true;
        }
        catch
        {
            ret = default(T);
            return false;
        }
    }

    /// <summary>
    /// 强制转换，不保证能转换成功，异常时将以默认值填入
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <param name="dvalue"></param>
    /// <returns></returns>
    public static T ToTypeValue<T>(object obj, T dvalue)
    {
        // dvalue serves for both missing input and failure, so ToTypeValue<int>("x", 7) and
        // ToTypeValue<int>(null, 7) both return 7.
        try
        {
            if (obj != null && obj != DBNull.Value)
            {
                if (obj.GetType() == typeof(T))
                    return (T)obj;
                else
                {
                    TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
                    return (T)tc.ConvertFromInvariantString(Convert.ToString(obj, CultureInfo.InvariantCulture));
                }
            }
            else
                return dvalue;
        }
        catch
        {
            return dvalue;
        }
    }

    /// <summary>
    /// 将获取到的值转换成可空类型的结构体，为空或转换失败时返回空值
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="obj"></param>
    /// <returns></returns>
    public static T? ToNullableValue<T>(object obj) where T : struct
    {
        // Null, DBNull and conversion failure all return null, so a caller cannot tell missing
        // input from unconvertible input. For example, "12" gives 12 for int, while "1x" gives
        // null.
        try
        {
            if (obj != null && obj != DBNull.Value)
            {
                if (obj.GetType() == typeof(T))
                    return new T?((T)obj);
                else
                {
                    TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
                    return new T?((T)tc.ConvertFromInvariantString(Convert.ToString(obj, CultureInfo.InvariantCulture)));
                }
            }
            else
                return null;
        }
        catch
        {
            return null;
        }
    }
    #endregion
}
}
