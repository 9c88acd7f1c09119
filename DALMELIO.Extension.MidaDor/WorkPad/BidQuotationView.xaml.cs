/*
 * Binds a private view model whose CommonViewer property builds the 投标报价和工程量清单 template viewer on
 * first read. The viewer is created only when a DataModel for the 示范文本/投标/投标报价和工程量清单 path has a
 * node; until then the getter returns null.
 */
using System.Windows;
using System.Windows.Controls;
using DALMELIO.Core.ViewModels;
using DALMELIO.Template.WorkPad;

namespace DALMELIO.Extension.MidaDor.WorkPad
{
    /// <summary>
    /// BidQuotationView.xaml 的交互逻辑
    /// </summary>
    public partial class BidQuotationView : UserControl
    {

        public BidQuotationView()
        {
            InitializeComponent();
            Model model = new Model();
            this.DataContext = model;
        }
        class Model: DataModel
        {
            CommonViewer commonView;

            public Model(): base(null)
            {

            }

            public CommonViewer CommonViewer
            {
                get
                {
                    // The lookup DataModel is constructed on every read, even after the viewer
                    // exists.
                    DataModel dataModelT = new DataModel("示范文本/投标/投标报价和工程量清单");
                    // A viewer already created or set is returned as is; the node check only gates
                    // first creation.
                    if (commonView == null && dataModelT.Node != null)
                    {
                        commonView = new CommonViewer("示范文本/投标报价和工程量清单", "示范文本/投标/投标报价和工程量清单", "投标报价和工程量清单");
                    }
                    return commonView;
                }
                set { SetProperty(ref commonView, value); }
            }
        }
    }
}
