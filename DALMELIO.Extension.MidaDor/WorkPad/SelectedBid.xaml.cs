/*
 * Lets the user pick one entry from a list read out of the tender's Data.xml and copies it into
 * the bid's 标包信息 data. The constructor loads every Item under /DALMELIO/基本信息/标包信息/标包信息 into
 * Model.ListData as ResultInfo rows. It also sets 标段组编号_Visible from the project settings.
 * Checking a radio button records the grid's selected row in curSelectedInfo. The button then
 * writes that row's ten fields into the bid data and brings up the BaseInfo2 pad if it is cached.
 */
namespace DALMELIO.Extension.MidaDor.WorkPad
{
    using System;
    using System.Windows;
    using DALMELIO.Core;
    using DALMELIO.Core.Controls.MessageBox;
    using DALMELIO.Core.Util;
    using DALMELIO.Core.ViewModels;
    using System.Collections.ObjectModel;
    using System.Xml;
    using System.IO;

    public partial class SelectedBid
    {
        #region Constructors

        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectedBid()
        {
            model = new Model();

            // The path comes from the current solution's WordDir, so a solution must be open and
            // its 招标书/GEFile/Data.xml must exist; otherwise XmlDocument.Load throws and the page
            // is not created.
            string filePath = Path.Combine(GEB7ServiceManager.SlnService.CurrentSln.WordDir, "招标书", "GEFile", "Data.xml");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(filePath);
            XmlElement jdxmInfo = xmlDoc.SelectSingleNode("/DALMELIO/基本信息/项目情况") as XmlElement;

            // True only for the exact text "是"; any other value hides the 标段组编号 field.
            model.标段组编号_Visible = jdxmInfo.GetValue("是否采用标段组") == "是";


            XmlNode Parts = xmlDoc.SelectSingleNode("/DALMELIO/基本信息/标包信息/标包信息");
            model.ListData = new ObservableCollection<ResultInfo>();
            // One ResultInfo per Item element, in document order; values are kept as the strings
            // GetValue returns, with no parsing of prices or lengths.
            foreach (XmlElement part in Parts.SelectNodes("Item"))
            {
                ResultInfo item = new ResultInfo();
                item.标段组编号 = part.GetValue("标段组编号");
                item.标包编码 = part.GetValue("标包编码");
                item.标包名称 = part.GetValue("标包名称");
                item.最高限价 = part.GetValue("最高限价");
                item.暂列金 = part.GetValue("暂列金");
                item.进入基准价计算下限值 = part.GetValue("进入基准价计算下限值");
                item.里程桩号 = part.GetValue("里程桩号");
                item.长度 = part.GetValue("长度");
                item.主要工程内容或工程量 = part.GetValue("主要工程内容或工程量");
                item.施工工期 = part.GetValue("施工工期");

                model.ListData.Add(item);
            }

            // Set before InitializeComponent so bindings created while the XAML loads already see
            // ListData and the visibility flag.
            this.DataContext = model;

            this.InitializeComponent();
        }
        #endregion
        public Model model { get; set; }

        /// <summary>
        ///  当前选择的标段信息
        /// </summary>
        ResultInfo curSelectedInfo;
        private void RadioButtonchecked_Checked(object sender, RoutedEventArgs e)
        {
            // Taken from the grid's SelectedValue rather than the sender; anything that is not a
            // ResultInfo leaves curSelectedInfo null, and Button_Click then warns.
            this.curSelectedInfo = this.ParaInfos.SelectedValue as ResultInfo;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (this.curSelectedInfo != null)
            {
                try
                {
                    DataModel SectionModel = new DataModel("投标基本信息/标包信息/标包信息");
                    // Only the first Item under the bid's 标包信息 node receives the values.
                    DataModel SectionItemModel = new DataModel(SectionModel.Node.SelectSingleNode("Item"));

                    SectionItemModel.SetValue("标段组编号", curSelectedInfo.标段组编号);
                    SectionItemModel.SetValue("标包编码", curSelectedInfo.标包编码);
                    SectionItemModel.SetValue("标包名称", curSelectedInfo.标包名称);
                    SectionItemModel.SetValue("最高限价", curSelectedInfo.最高限价);
                    SectionItemModel.SetValue("暂列金", curSelectedInfo.暂列金);
                    SectionItemModel.SetValue("进入基准价计算下限值", curSelectedInfo.进入基准价计算下限值);
                    SectionItemModel.SetValue("里程桩号", curSelectedInfo.里程桩号);
                    SectionItemModel.SetValue("长度", curSelectedInfo.长度);
                    SectionItemModel.SetValue("主要工程内容或工程量", curSelectedInfo.主要工程内容或工程量);
                    SectionItemModel.SetValue("施工工期", curSelectedInfo.施工工期);

                    // The pad is activated only if the workbench already cached it under this key;
                    // otherwise the values are written but this view stays active.
                    if (GEB7ServiceManager.WorkBenchService.Cache.ContainsKey("/DALMELIO.BaseInfo;component/UI/WorkPad/BaseInfo2.xaml?GUID="))
                    {
                        GEB7ServiceManager.WorkBenchService.ActiveWorkbenchPad = GEB7ServiceManager.WorkBenchService.Cache["/DALMELIO.BaseInfo;component/UI/WorkPad/BaseInfo2.xaml?GUID="];
                    }
                }
                catch (Exception ex)
                {

                    // A failure while writing is logged under this label and not shown to the
                    // user.
                    GEB7Logger.Error("同步标段信息到基本信息", ex);
                }
            }
            else
            {
                MessageInfo.ShowWarningInfo("请先选择标段");
            }
            
        }

       

        #region "Defination"

        /// <summary>
        ///视图绑定类
        /// </summary>
        public class Model : ViewModel
        {
            public ObservableCollection<ResultInfo> ListData { get; set; }

            /// <summary>
            /// Starts true, so the field shows until the constructor reads the project flag.
            /// </summary>
            private bool _标段组编号_Visible = true;

            public bool 标段组编号_Visible
            {
                get
                {
                    return this._标段组编号_Visible;
                }

                set
                {
                    // Passes the property name to SetProperty, the name that bindings on
                    // 標段组编号_Visible listen for.
                    this.SetProperty(ref this._标段组编号_Visible, value, "标段组编号_Visible");
                }
            }
        }

        /// <summary>
        /// 查询结果信息类
        /// </summary>
        public class ResultInfo
        {
            /// <summary>
            /// Every field is kept as text: Data.xml fills it in the constructor, and Button_Click
            /// writes it back.
            /// </summary>
            public string 标段组编号 { get; set; }
            public string 标包名称 { get; set; }

            public string 标包编码 { get; set; }

            public string 最高限价 { get; set; }

            public string 暂列金 { get; set; }

            public string 进入基准价计算下限值 { get; set; }

            public string 里程桩号 { get; set; }

            public string 长度 { get; set; }

            public string 主要工程内容或工程量 { get; set; }

            public string 施工工期 { get; set; }
        }



        #endregion
    }
}
