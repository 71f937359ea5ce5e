/*
 * Lets the user pick which app groups to install. On load it writes the chosen folder into
 * Common's installer and updater paths, then builds the list from
 * FunctionPanelGroupsModel.GetPanelGroups, dropping the ignored group and ignored apps. It
 * pre-checks either the apps chosen earlier in Common.SelectedPanelGroupsList or, when none were
 * chosen, the default list. The select-all box and row clicks flip IsChecked on the shared model
 * objects, and CompleteCommand copies the checked ones back into Common before closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using selleVik.WpfToolkits.Controls;
using selleVik.WpfToolkits.SimpleMVVM;
using selleVik.Installer.Extensions;
using selleVik.Installer.Model;
using System.IO;

namespace selleVik.Installer.SettingWindows
{
    /// <summary>
    /// SelectAppsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectAppsWindow : WindowBase
    {
        /// <summary>
        /// Install root used for both the installer path and the updater path when the window
        /// loads; the wizard sets it to the folder it chose.
        /// </summary>
        public string SelectedFolder { get; set; } = @"C:\Program Files (x86)\selleVik";
        /// <summary>
        /// Holds the same model objects as AppJsonList, so a check made through the view is seen
        /// when SelectedApps walks AppJsonList.
        /// </summary>
        public ObservableCollection<FunctionPanelGroupsModel> AppList { get; private set; }
        /// <summary>
        /// If loading throws, this keeps whatever entries were added before the failure.
        /// </summary>
        public List<FunctionPanelGroupsModel> AppJsonList { get; private set; }

        public SelectAppsWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 全选按钮选中事件
        /// </summary>
        private void checkBoxAll_Checked(object sender, RoutedEventArgs e)
        {
            // Touches only unchecked items, so items already checked get no extra change.
            foreach (FunctionPanelGroupsModel fun in AppList)
            {
                if (!fun.IsChecked)
                {
                    fun.IsChecked = !fun.IsChecked;
                }
            }
        }
        /// <summary>
        /// 全选按钮未选中事件
        /// </summary>
        private void checkBoxAll_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (FunctionPanelGroupsModel fun in AppList)
            {
                if (fun.IsChecked)
                {
                    fun.IsChecked = !fun.IsChecked;
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click on a row toggles its model; a sender that is not a Grid, or whose
            // DataContext is another type, is ignored.
            if (((sender as System.Windows.Controls.Grid)?.DataContext is FunctionPanelGroupsModel data))
            {
                data.IsChecked = !data.IsChecked;
            }
        }

        public ICommand CompleteCommand
        {
            get
            {
                // The getter builds a new command on each read.
                return new RelayCommand(async () =>
                {
                    // The selection is stored in Common before the window closes.
                    SelectedApps();
                    Close();
                }, false);
            }
        }

        private void SelectAppsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The updater path is Common.UpdaterFolder appended to SelectedFolder, so both paths
            // follow the folder chosen in the wizard.
            Common.UpdaterPath = System.IO.Path.Combine(SelectedFolder, Common.UpdaterFolder);
            Common.InstallerPath = SelectedFolder;
            InitApps();
        }

        private void InitApps()
        {
            AppJsonList = new List<FunctionPanelGroupsModel>();
            try
            {
                var list = FunctionPanelGroupsModel.GetPanelGroups()
                    .Where(a => (a.GroupName != Common.IgnoreGroupName && !Common.IgnoreAppList.Contains(a.Name)))
                    .ToList()
                    ;
                // Counted once: any earlier selection switches every app to restore mode instead
                // of the defaults.
                int panelCount = Common.SelectedPanelGroupsList.Count();
                foreach (var app in list)
                {
                    if (panelCount > 0)//如果选择过应用列表，则默认选择旧的
                    {
                        // Earlier choices match by Name, so a new model object with the same name
                        // is checked again.
                        if (Common.SelectedPanelGroupsList.Where(p => p.Name == app.Name).Count() > 0)
                        {
                            app.IsChecked = true;
                        }
                    }
                    else//如果未选择过应用列表，则只选择推荐的应用
                    {
                        if (Common.DefaultAppList.Contains(app.Name))
                        {
                            app.IsChecked = true;
                        }
                    }
                    app.Icon = FunctionPanelGroupsModel.LoadIconFromResource(app.RelativeIconPath);
                    AppJsonList.Add(app);
                }
            }
            catch (Exception ex)
            {
                // The error is logged rather than thrown, so the window still opens with a partial
                // or empty list.
                Log.Error("InitApps->初始化json数据失败:" + ex.ToString());
            }
            // AppList is assigned after InitializeComponent; its woven setter raises the change
            // notice the binding needs.
            AppList = new ObservableCollection<FunctionPanelGroupsModel>(AppJsonList);
        }

        /// <summary>
        /// 获取已选中的应该列表
        /// </summary>
        private void SelectedApps()
        {
            // A new collection replaces the old one, so the earlier selection is discarded
            // entirely and the new order follows AppJsonList.
            Common.SelectedPanelGroupsList = new ObservableCollection<FunctionPanelGroupsModel>();
            foreach (FunctionPanelGroupsModel fun in AppJsonList)
            {
                if (fun.IsChecked)
                {
                    Common.SelectedPanelGroupsList.Add(fun);
                }
            }
        }
    }
}
