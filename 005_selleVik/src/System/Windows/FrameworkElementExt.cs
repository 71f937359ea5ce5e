/*
 * Searches WPF visual and logical trees. FindAnchestor climbs visual parents starting from the
 * object itself. FindItemsPanel walks visual children depth-first for the element hosted by an
 * ItemsPresenter. LogicalTreeHelperEx walks logical children depth-first, or logical parents
 * upward, testing each node with a caller's predicate or a type check.
 */
using selleVik;

using System;
using System.Windows;
using System.Windows.Media;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Threading;

namespace System.Windows
{
    public static class FrameworkElementExt
    {
        /// <summary>
        /// 获取父辈.
        /// </summary>
        /// <param name="current">当前对象</param>
        /// <returns>父辈</returns>
        public static T FindAnchestor<T>(this DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                // The start object is tested first, so an element of type T returns itself.
                if (current is T)
                {
                    return (T)current;
                }
                try
                {
                    // GetParent throws for objects that are not Visual or Visual3D. That is caught
                    // and ends the search with null.
                    current = VisualTreeHelper.GetParent(current);
                }
                catch
                {
                    return null;
                }
            } while (current != null);
            return null;
        }

        /// <summary>
        /// 查找带ItemsPresenter的可视对象
        /// </summary>
        public static object FindItemsPanel(this Visual visual)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                if (VisualTreeHelper.GetChild(visual, i) is Visual child)
                {
                    // A child whose visual parent is an ItemsPresenter is the items panel. The
                    // search is depth-first in child order and returns the first one found.
                    if (child != null && VisualTreeHelper.GetParent(child) is ItemsPresenter) return child;

                    var r = FindItemsPanel(child);
                    if (r != null) return r;
                }
            }

            return null;
        }

    }

    public static class LogicalTreeHelperEx
    {
        /// <summary>
        /// 查找子对象
        /// </summary>
        public static void FindChilds(DependencyObject obj, IList output, Func<object, bool> func)
        {
            // Logical children can include plain objects such as strings. These are tested by func
            // and can be collected, but they are not descended into.
            var childs = LogicalTreeHelper.GetChildren(obj);
            if (childs != null)
            {
                foreach (var child in childs)
                {
                    if (func(child)) output.Add(child);
                    if (child is DependencyObject) FindChilds(child as DependencyObject, output, func);
                }
            }
        }

        /// <summary>
        /// 查找父对象
        /// </summary>
        public static object FindParent(DependencyObject obj, Func<DependencyObject, bool> func)
        {
            while (obj != null)
            {
                // The start object is tested before any parent.
                if (func(obj)) return obj;
                obj = LogicalTreeHelper.GetParent(obj);
            }
            return null;
        }

        /// <summary>
        /// 查找指定类型的父亲
        /// </summary>
        public static T FindParent<T>(DependencyObject obj)
        {
            // When nothing matches, null is cast to T, which gives null for a reference type and
            // throws NullReferenceException for a value type.
            return (T)FindParent(obj, (o) => o is T);
        }

        /// <summary>
        /// 查找指定类型的孩子
        /// </summary>
        public static T FindChild<T>(DependencyObject obj)
        {
            return (T)FindChild(obj, (o) => o is T);
        }

        /// <summary>
        /// 查找对象
        /// </summary>
        public static object FindChild(DependencyObject obj, Func<DependencyObject, bool> func)
        {
            // Unlike FindChilds, only DependencyObject children are tested here, and the first
            // depth-first match ends the search.
            var childs = LogicalTreeHelper.GetChildren(obj);
            if (childs != null)
            {
                foreach (var child in childs)
                {
                    var childObj = child as DependencyObject;
                    if (childObj != null)
                    {
                        if (func(childObj)) return childObj;
                        var result = FindChild(childObj, func);
                        if (result != null) return result;
                    }
                }
            }
            return null;
        }
    }

}
