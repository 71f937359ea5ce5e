using System.Runtime.InteropServices;
using System.Threading;

namespace System.Windows
{
    // app扩展
    public static class ApplicationExtensions
    {
        // app单例对象
        private static System.Threading.Mutex mutex;
        // 开启单例模式
        public static bool EnableSingleton(this Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            try
            {
                bool createNew;
                var appGuid = GetAssemblyGuid(application);
                mutex = new Mutex(true, appGuid, out createNew);
                if (createNew)
                {
                    application.Exit += Application_Exit;
                    return true;
                }
                else
                {
                    DisposeSingletonResources(application);
                    return false;
                }
            }
            catch (Exception ex)
            {
                selleVik.Log.Info(ex.ToString());
                return true;
            }

        }

        #region 额外的方法
        private static void Application_Exit(object sender, ExitEventArgs e)
        {
            DisposeSingletonResources(sender as Application);
        }

        public static string GetAssemblyGuid(this Application application)
        {
            var assembly = application.GetType().Assembly;
            var guidAttr = Attribute.GetCustomAttribute(assembly, typeof(GuidAttribute)) as GuidAttribute;
            if (guidAttr == null) throw new ArgumentException($"未能在程序集“{assembly.FullName}”上找到“{typeof(GuidAttribute).FullName}”特性。");
            return guidAttr.Value;
        }

        private static void DisposeSingletonResources(this Application application)
        {
            application.Exit -= Application_Exit;
            if (mutex != null)
            {
                if (mutex.WaitOne(8))
                {
                    mutex.ReleaseMutex();
                    mutex.ReleaseMutex();
                }
                mutex.Dispose();
            }
        }
        #endregion
    }
}
