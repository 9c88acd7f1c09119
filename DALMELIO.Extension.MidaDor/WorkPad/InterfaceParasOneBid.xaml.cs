/*
 * Builds a selectable list of project records from a dynamic service response, keeping only the
 * packages whose group mode equals the given mode, and binds that list as the control's
 * DataContext. The user can filter the list by project name or code, pick one record with a row
 * radio button, and pick one of its bid sections with a nested radio button. curSelectedInfo and
 * the IsChecked flags on BidInfo carry that choice from the selection handlers to Button_Click.
 * Button_Click copies the chosen record's and section's properties into the data models listed
 * under SynDataPaths/Item in a configuration model, checks required values and matching modes,
 * then saves the solution and reloads the workbench. Three focus and mouse handlers show and clear
 * the search box placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Serialization;
using DALMELIO.Core.Controls.MessageBox;
using DALMELIO.Core;
using DALMELIO.Core.ViewModels;
using DALMELIO.Core.GEB7ServiceManager;
using System.Xml;
using System.Reflection;

namespace DALMELIO.Extension.MidaDor.WorkPad
{
    /// <summary>
    /// InterfaceParasOneBid.xaml 的交互逻辑
    /// </summary>
    public partial class InterfaceParasOneBid : UserControl
    {
        /// <summary>
        /// Holds every record built in the constructor. Searches bind filtered copies but always
        /// filter from this list, so clearing the search brings back all records.
        /// </summary>
        private List<ResultInfo> listData;

        /// <summary>
        /// 工程标段地区
        /// </summary>
        public static string Area { get; set; }

        /// <summary>
        /// 当前选中标段
        /// </summary>
        public ResultInfo curSelectedInfo { get; set; }
        /// <summary>
        /// 返回结果集
        /// </summary>
        public class ResultInfo
        {
            /// <summary>
            /// 是否分标段
            /// </summary>
            public string IsMulBid { get; set; }
            /// <summary>
            /// 分标模式
            /// </summary>
            public string BidGroupMode { get; set; }
            /// <summary>
            /// 项目编号
            /// </summary>
            public string ProjectCode { get; set; }
            /// <summary>
            /// 项目名称
            /// </summary>
            public string ProjectName { get; set; }

            /// <summary>
            /// 招标人名称
            /// </summary>
            public string Tenderee { get; set; }

            /// <summary>
            /// 招标人地址
            /// </summary>
            public string TendereeAddress { get; set; }

            /// <summary>
            /// 招标人联系人
            /// </summary>
            public string TendereeContact { get; set; }

            /// <summary>
            /// 招标人联系电话
            /// </summary>
            public string TendereeContactPhone { get; set; }

            /// <summary>
            /// 招标人代理名称
            /// </summary>
            public string Agency { get; set; }

            /// <summary>
            /// 招标人代理地址
            /// </summary>
            public string AgencyAddress { get; set; }


            /// <summary>
            /// 招标人代理联系人
            /// </summary>
            public string AgencyContact { get; set; }

            /// <summary>
            /// 招标人代理联系电话
            /// </summary>
            public string AgencyContactPhone { get; set; }

            /// <summary>
            /// 招标方式
            /// </summary>
            public string TenderMode { get; set; }

            /// <summary>
            /// 资格审查方式
            /// </summary>
            public string QualificationReview { get; set; }
            /// <summary>
            /// 标段列表
            /// </summary>
            public List<BidInfo> BidInfoList { get; set; }

        }
        /// <summary>
        /// 标段实体
        /// </summary>
        public class BidInfo
        {
            /// <summary>
            /// 是否已选中
            /// </summary>
            public bool IsChecked { get; set; }

            /// <summary>
            /// 标段名称
            /// </summary>
            public string BidName { get; set; }
            /// <summary>
            /// 标段编号
            /// </summary>
            public string BidCode { get; set; }
            /// <summary>
            /// 标段内容
            /// </summary>
            public string BidContent { get; set; }

            /// <summary>
            /// 标包组名称
            /// </summary>
            public string GroupName { get; set; }

            /// <summary>
            /// 标包组编号
            /// </summary>
            public string GroupCode { get; set; }
        }
        /// <summary>
        /// Each element of responses.bidPackageInfoList, and each of its bidInfoList items, must
        /// expose the camel-case members read below. Because these are dynamic, a missing member
        /// fails at run time, not at compile time.
        /// </summary>
        public InterfaceParasOneBid(dynamic responses,string bidMode)
        {
            this.listData = new List<ResultInfo>();
            // The variable is declared outside the loop but gets a new object on each match, so
            // every entry in listData is a separate instance.
            ResultInfo info = null;
            foreach (dynamic item in responses.bidPackageInfoList)
            {
                //是否单标段分标段
                if (item.bidGroupMode == bidMode)
                {
                    // Only packages whose bidGroupMode equals bidMode reach this point; the rest
                    // are dropped, so listData can be empty.
                    info = new ResultInfo();
                    info.ProjectName = item.projectName;
                    info.ProjectCode = item.projectCode;
                    info.IsMulBid = item.isMulBid;
                    info.BidGroupMode = item.bidGroupMode;

                    // Sections are copied in response order, and IsChecked starts out false on
                    // every one.
                    info.BidInfoList = new List<BidInfo>();
                    foreach (dynamic bidInfo in item.bidInfoList)
                    {
                        BidInfo entity = new BidInfo();
                        entity.BidName = bidInfo.bidName;
                        entity.BidCode = bidInfo.bidCode;
                        entity.BidContent = bidInfo.bidContent;
                        entity.GroupName = bidInfo.groupName;
                        entity.GroupCode = bidInfo.groupCode;
                        info.BidInfoList.Add(entity);
                    }
                    info.TenderMode = item.tenderMode;
                    info.QualificationReview = item.qualificationReview;
                    info.Tenderee = item.tenderee;
                    info.TendereeAddress = item.tendereeAddress;
                    info.TendereeContact = item.tendereeContact;
                    info.TendereeContactPhone = item.tendereeContactPhone;
                    info.Agency = item.agency;
                    info.AgencyAddress = item.agencyAddress;
                    info.AgencyContact = item.agencyContact;
                    info.AgencyContactPhone = item.agencyContactPhone;
                    listData.Add(info);
                }
            }

            // The DataContext is set before InitializeComponent, so the XAML bindings find the
            // list as soon as the elements load.
            DataContext = listData;
            InitializeComponent();
            // These handlers are attached after InitializeComponent because txt_Search exists only
            // after that call.
            txt_Search.PreviewMouseDown += Txt_Search_PreviewMouseDown;
            txt_Search.GotFocus += Txt_Search_GotFocus;
            txt_Search.LostFocus += Txt_Search_LostFocus;


        }

        #region 事件
        /// <summary>
        /// Puts the placeholder back only when the box is left exactly empty; whitespace-only text
        /// stays. It then re-arms the click handler, so the next click again only gives focus.
        /// </summary>
        private void Txt_Search_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txt_Search.Text == "")
            {
                txt_Search.Text = "请输入项目名称或项目编号";
            }
            txt_Search.PreviewMouseDown += Txt_Search_PreviewMouseDown;
        }

        /// <summary>
        /// Clears the text only when it is exactly the placeholder, so anything the user typed is
        /// kept.
        /// </summary>
        private void Txt_Search_GotFocus(object sender, RoutedEventArgs e)
        {
            if (txt_Search.Text == "请输入项目名称或项目编号")
            {
                txt_Search.Text = "";
            }
        }

        private void Txt_Search_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Focus raises GotFocus, and that handler clears the placeholder.
            txt_Search.Focus();
            // Marking the event handled stops the default mouse handling. The click then only
            // gives focus, and GotFocus clears the placeholder; later clicks in the focused box
            // place the caret until LostFocus subscribes again.
            e.Handled = true;
            txt_Search.PreviewMouseDown -= Txt_Search_PreviewMouseDown;
        }


        /// <summary>
        /// 展开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            this.FindVisualParent<DataGridRow>(sender as Expander).DetailsVisibility = Visibility.Visible;
        }
        /// <summary>
        /// 收缩
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.FindVisualParent<DataGridRow>(sender as Expander).DetailsVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// RadioButton选中事件（选择报建信息）
        /// </summary>
        private void RadioButtonchecked_Checked(object sender, RoutedEventArgs e)
        {

            // Clears the section checks of the previously chosen record, so a checked section can
            // only ever belong to the current record.
            if (curSelectedInfo != null)
            {
                // All stops at the first false, so the predicate always returns true to make it
                // visit every section, like a foreach.
                curSelectedInfo.BidInfoList.All(x =>
                {
                    x.IsChecked = false;
                    return true;
                });
            }
            // Takes the bound item of the selected row. This can be null when no row is selected,
            // and Button_Click handles that case.
            curSelectedInfo = ParaInfos.SelectedValue as ResultInfo;
            btn_OK.IsEnabled = true;
        }
        /// <summary>
        /// RadioButton选中事件(选择标段)
        /// </summary>
        private void RadioButtonBidInfoSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Every section of the current record is unchecked first, so at most one section is
            // checked at a time.
            if (curSelectedInfo != null)
            {
                curSelectedInfo.BidInfoList.All(x =>
                {
                    x.IsChecked = false;
                    return true;
                });
            }
            if (sender is RadioButton)
            {
                // Each nested radio button is bound to its own BidInfo, so its DataContext
                // identifies the section that was clicked.
                BidInfo dataSource = (sender as RadioButton).DataContext as BidInfo;
                // Sections are matched by BidCode, not by reference. For example, if record A is
                // selected and the user clicks section B2 of row B, A's list has no B2 code, so
                // the flag stays false and the radio button is reset to unchecked.
                if (curSelectedInfo != null && curSelectedInfo.BidInfoList.Exists(x => x.BidCode == dataSource.BidCode))
                {
                    dataSource.IsChecked = true;
                }
                (sender as RadioButton).IsChecked =dataSource.IsChecked;
            }
        }

        private void dgBidInfoList_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FindVisualChildByName<DataGrid>((DataGridRow)ParaInfos.ItemContainerGenerator.ContainerFromIndex(ParaInfos.SelectedIndex), "dgBidInfoList");
        }
        /// <summary>
        /// 获取报建信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (curSelectedInfo != null)
            {
                // The first checked section is used; the radio handlers keep at most one checked.
                var bidInfo = curSelectedInfo.BidInfoList.Where(p => p.IsChecked == true).FirstOrDefault();
                // When no section is checked, the method warns and returns before any model is
                // written.
                if (curSelectedInfo.BidInfoList.Where(p => p.IsChecked == true).Count()<=0)
                {
                    MessageInfo.ShowWarningInfo("请先选择该报建信息标段！");
                    return;
                }
                // This configuration model's node lists SynDataPaths/Item entries, and each entry
                // has a ModelPath attribute and a ValueNodes attribute.
                var dataModel = new DataModel("获取报建信息");
                var bidSectionViewDataModel = new DataModel("评标办法/设置/基本信息");
                // The tool's current tender mode and qualification review mode are read here, so a
                // record whose values differ can be rejected below.
                var tenderMode = bidSectionViewDataModel.GetValue("招标方式").ToSafeString();
                var qualificationReviewMode=bidSectionViewDataModel.GetValue("资格审查方式").ToSafeString();
                var areaSelectPath = new DataModel("设置/行业").GetValue("Value").ToString();
                foreach (XmlNode item in dataModel.Node.SelectNodes("SynDataPaths/Item"))
                {
                    var dm = new DataModel(item.GetSafeAttributeValue("ModelPath"));
                    // ValueNodes is a comma-separated list of key:PropertyName:Flag entries. For
                    // example, "Code:ProjectCode:Required" writes ProjectCode under key Code and
                    // needs it non-empty. Every entry needs all three parts, and any flag other
                    // than "Required" makes the value optional.
                    foreach (string valueNode in item.GetSafeAttributeValue("ValueNodes").Split(','))
                    {
                        string[] arr = valueNode.Split(':');
                        string key = arr[0];
                        string propertyName = arr[1];
                        bool required = arr[2] == "Required";
                        var val = "";
                        // BidName and BidCode are read from the chosen section and every other
                        // property from the record, all by reflection. Each name must match a
                        // property of BidInfo or ResultInfo exactly, or GetProperty returns null
                        // and the next call throws.
                        if (propertyName =="BidName" || propertyName == "BidCode")
                        {
                            val = bidInfo.GetType().GetProperty(propertyName).GetValue(bidInfo, null).ToSafeString();
                        }
                        else
                        {
                            val = curSelectedInfo.GetType().GetProperty(propertyName).GetValue(curSelectedInfo, null).ToSafeString();
                            // The tender mode must match only when the industry setting equals
                            // this one value, while the qualification review mode must match for
                            // every industry.
                            if(areaSelectPath == "水运工程" && propertyName=="TenderMode" && val!=tenderMode)
                            {
                                // Returning here skips SaveData and the workbench reload, although
                                // values already set earlier in this pass remain in their models.
                                MessageInfo.ShowWarningInfo("该报建信息" + key + "与工具不匹配，请重新获取！");
                                return;
                            }
                            if (propertyName == "QualificationReview" && val != qualificationReviewMode)
                            {
                                MessageInfo.ShowWarningInfo("该报建信息" + key + "与工具不匹配，请重新获取！");
                                return;
                            }
                        }
                        // An empty value never overwrites what a model already holds. An optional
                        // value is skipped, and a required one stops the whole operation.
                        if (!string.IsNullOrEmpty(val))
                        {
                            dm.SetValue(key, val);
                        }
                        else if (required)
                        {
                            MessageInfo.ShowWarningInfo(key + "不能为空");

                            return;
                        }
                        
                    }
                }
                // The solution is saved only after every item and entry has passed its checks, and
                // then the workbench is reloaded.
                SlnService.CurrentSln.SaveData();
                WorkBenchService.Load();
            }
            else
            {
                MessageInfo.ShowWarningInfo("请先选择报建信息");
                return;
            }
        }



        /// <summary>
        /// 工程标段搜索
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Search_Click(object sender, RoutedEventArgs e)
        {
            string searchTxt = txt_Search.Text.Trim();

            // Empty input, or the unchanged placeholder, binds the full list again.
            if (!string.IsNullOrEmpty(searchTxt) && !searchTxt.Equals("请输入项目名称或项目编号"))
            {
                // When nothing matches, this binds an empty list, not the full one.
                List<ResultInfo> rsfiltered = listData.Where(item =>
                {
                    // Matching is a case-insensitive substring test on either field; for example,
                    // "ab" matches the project code "XAB-01".
                    return IsContainValues(item.ProjectName, searchTxt) || IsContainValues(item.ProjectCode, searchTxt);
                }).ToList();

                if (rsfiltered != null)
                {
                    DataContext = rsfiltered;
                }
                else
                {
                    DataContext = listData;
                }
            }
            else
            {
                DataContext = listData;
            }
        }
        /// <summary>
        /// 检测单位类型是否字符含指定字符值
        /// </summary>
        /// <param name="values"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsContainValues(string values,string value)
        {
            bool isContain = false;
            // A null or empty field never matches, so such records drop out of every non-empty
            // search.
            if (string.IsNullOrEmpty(values))
            {
                isContain = false;
            }
            else
            {
                // Both strings are lower-cased with the current culture before the substring test.
                if (values.ToLower().Contains(value.ToLower()))
                {
                    isContain = true;
                }
            }
            return isContain;
        }
        #endregion
        #region 递归父级和子集
        /// <summary>
        /// Walks up with VisualTreeHelper.GetParent and returns the nearest ancestor of type T,
        /// never the child itself. It returns null once the root is passed.
        /// </summary>
        public T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            //child是WPF里DependencyObject类中的对象
            //递归在visual tree中查找符合要求的visual parent,类型是T
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindVisualParent<T>(parentObject);
        }
        /// <summary>
        /// Searches depth first, checking each child before its own children, and returns on the
        /// first element whose Name equals name. If that element is not a T, the method returns
        /// null instead of searching further.
        /// </summary>
        public T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            //递归访问Visual tree，搜索具有特定名称的子object
            if (parent != null)
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    // Elements without a Name value compare as not equal here, so the search goes
                    // on into their children.
                    if (child.GetValue(Control.NameProperty) as string == name)
                        return child as T;
                    else
                    {
                        T result = FindVisualChildByName<T>(child, name);
                        if (result != null)
                            return result;
                    }
                }
            }
            // Also reached when parent is null, so a null container simply yields null.
            return null;
        }
        #endregion
    }
}
