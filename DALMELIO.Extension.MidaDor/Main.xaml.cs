/*
 * Hosts a PdfModel's viewers in a WPF control: each constructor builds the model for a CA type
 * (瑞证通 by default), binds it as data context, then places its four viewers in their
 * WindowsFormsHost elements.
 */
using System.Windows.Controls;
using static DALMELIO.Extension.MidaDor.SelectCA;

namespace DALMELIO.Extension.MidaDor
{
    /// <summary>
    /// Main.xaml 的交互逻辑
    /// </summary>
    public partial class Main : UserControl
    {
        public PdfModel Model;
        public Main()
        {
            InitializeComponent();
            Model = new PdfModel(CA方式类型.瑞证通);
            this.DataContext = Model;
            // Must run after Model is assigned, because it reads each viewer from Model.
            HostViewers();
        }
        public Main(CA方式类型 catype)
        {
            InitializeComponent();
            Model = new PdfModel(catype);
            this.DataContext = Model;
            HostViewers();
        }

        /// <summary>
        /// WindowsFormsHost.Child can't be bound, so the model's viewers are hosted here.
        /// </summary>
        private void HostViewers()
        {
            hostView.Child = Model.View;
            hostViewUnify.Child = Model.ViewUnify;
            hostViewWebPDF.Child = Model.ViewWebPDF;
            hostWebPDF2018.Child = Model.WebPDF2018;
        }
    }
}
