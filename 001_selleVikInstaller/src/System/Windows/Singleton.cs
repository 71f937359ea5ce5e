/*
 * Keeps one shared instance of T, built lazily with its parameterless constructor, and shows it as
 * a window. When T is a Window, its Closing event clears the stored instance, so the next Show,
 * ShowDialog or Instance access builds a fresh window instead of touching a closed one. For a T
 * that is not a Window, Show and ShowDialog throw away the instance they created.
 */
using selleVik.Update.Utils;
using System.Windows;
using System.Windows.Controls;

namespace System.Windows
{
    // 单例窗口
    public static class Singleton<T> where T : class, new()
    {
        private static volatile T _instance;

        public static T Instance => _instance ?? ResetAndGetInstance();

        public static bool HasInstance => _instance != null;


        // show方法
        public static void Show()
        {
            if (_instance == null) ResetAndGetInstance();

            if (_instance is Window)
            {
                var win = _instance as Window;
                win.Show();
                win.Activate();
            }
            else _instance = default(T);
        }

        // close方法
        public static void Close()
        {
            var win = _instance as Window;
            win?.Close();
        }

        // showdialog方法
        public static bool ShowDialog()
        {
            if (_instance == null) ResetAndGetInstance();

            if (_instance is Window)
            {
                var win = _instance as Window;
                // A null dialog result, as when the window closes without setting DialogResult,
                // counts as false.
                return win.ShowDialog().GetValueOrDefault();
            }
            else
            {
                _instance = default(T);// 重置实例
                return false;
            }
        }

        // 重置并获取实例
        private static T ResetAndGetInstance()
        {
            if (_instance == null)
            {
                CreateInstance();

                if (_instance is Window)
                {
                    var win = _instance as Window;

                    win.Closing += (sender, e) =>
                    {
                        _instance = default(T);// 重置实例
                    };
                }
            }
            return _instance;
        }

        // 创建实例
        private static void CreateInstance()
        {
            _instance = new T();
        }
    }
}
