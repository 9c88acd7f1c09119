/*
 * Holds the viewer controls for a PDF view and flags saying which one to show, chosen once by the
 * CA method passed to the constructor. Each case creates at most one control and sets its matching
 * flag, leaving the others null and false. The flags have private setters and are only set in the
 * constructor, without change notification. The four control properties notify through
 * SetProperty.
 */
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.Plugin.Controls;
using DALMELIO.Core.Util;
using System.Windows;

namespace DALMELIO.Extension.MidaDor
{
    public class PdfModel : ViewModel
    {
        CamViewer _view;
        public CamViewer View
        {
            get { return _view; }
            set { SetProperty(ref _view, value); }
        }
        CamViewer _viewUnify;
        public CamViewer ViewUnify
        {
            get { return _viewUnify; }
            set { SetProperty(ref _viewUnify, value); }
        }
        /// <summary>
        /// Filled only by the constructor's default case, with argument true; the 手机移动证书 case uses
        /// the separate WebPDF2018 property below, with false.
        /// </summary>
        iWebPDF2018 _viewWebPDF;
        public iWebPDF2018 ViewWebPDF
        {
            get { return _viewWebPDF; }
            set
            {
                SetProperty(ref _viewWebPDF, value);
            }
        }
        iWebPDF2018 _viewWebPDF2018;
        public iWebPDF2018 WebPDF2018
        {
            get { return _viewWebPDF2018; }
            set
            {
                SetProperty(ref _viewWebPDF2018, value);
            }
        }
        /// <summary>
        /// CA控件可视性，当CA方式选择多CA客户端时->>可视
        /// </summary>
        public bool IsViewVisibility { get; private set; }
        /// <summary>
        /// CA控件可视性，当CA方式选择省企业统一CA时->>可视
        /// </summary>
        public bool IsViewUnifyVisibility { get; private set; }
        /// <summary>
        /// web控件可视性，当CA方式选择瑞证通CA时->>可视
        /// </summary>
        public bool IsViewWebVisibility { get; private set; }
        /// <summary>
        /// web控件可视性，当CA方式选择手机移动证书时->>可视
        /// </summary>
        public bool IsViewWebPDF2018Visibility { get; private set; }
        /// <summary>
        /// web控件可视性，当CA方式选择便利签时->>可视
        /// </summary>
        public bool IsViewRalsalixCAVisibility { get; private set; }
        /// <summary>
        /// Example: 手机移动证书 creates WebPDF2018(false) and shows only it; 便利签 creates no control and
        /// only sets its flag; 瑞证通 and 空 both fall to default, creating ViewWebPDF(true).
        /// </summary>
        public PdfModel(SelectCA.CA方式类型 CAType)
        {
            switch (CAType)
            {
                case SelectCA.CA方式类型.多CA客户端:
                    // Backing fields are assigned directly here, so SetProperty and its
                    // notification are not invoked.
                    _view = new CamViewer();
                    IsViewVisibility = true;
                    break;
                case SelectCA.CA方式类型.省企业统一CA:
                    _viewUnify = new CamViewer();
                    IsViewUnifyVisibility = true;
                    break;
                case SelectCA.CA方式类型.手机移动证书:
                    _viewWebPDF2018 = new iWebPDF2018(false);
                    IsViewWebPDF2018Visibility = true;
                    break;
                case SelectCA.CA方式类型.便利签:
                    IsViewRalsalixCAVisibility = true;
                    break;
                default:

                    _viewWebPDF = new iWebPDF2018(true);
                    IsViewWebVisibility = true;
                    break;
            }
        }

    }
}
