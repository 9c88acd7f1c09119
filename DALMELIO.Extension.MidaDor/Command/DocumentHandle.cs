/*
 * Wraps a Main viewer control so the host can drive it through IDocumentHandler. Main is built
 * from SelectCA.CAType, and Main.Model exposes four viewers: View, ViewUnify, WebPDF2018 and
 * ViewWebPDF. Navigation, loading, printing, reloading and seal counting read SelectCA.CAType on
 * every call and forward to the one viewer that matches it. Close and Save instead act on
 * whichever of the four are not null.
 */
using System;
using System.Windows.Controls;
using DALMELIO.Core;
using DALMELIO.Core.Documents;
using DALMELIO.Extension.MidaDor;

namespace DALMELIO.Extension.MidaDor.Command
{
    public class DocumentHandle : IDocumentHandler
    {
        /// <summary>
        /// The control that GetViewer returns, created in the constructor and never reassigned, so
        /// every other member relies on it being set.
        /// </summary>
        private Main Viewer;

        public DocumentHandle()
        {
            try
            {
                this.Viewer = new Main(SelectCA.CAType);
            }
            catch (Exception ex)
            {
                // A construction failure is logged with the original exception and then rethrown
                // as a plain Exception carrying the original message, so a handler never exists
                // without a Viewer.
                GEB7Logger.Error("签章组件初始化异常", ex);
                throw new Exception(string.Format("签章组件初始化异常，{0}",ex.Message));
            }
        }

        public bool ChangeViewerState(ViewerState state)
        {
            // Accepts any state without passing it to a viewer.
            return true;
        }

        public bool Close()
        {
            // Unlike the dispatching members, Close ignores CAType and closes each viewer that
            // exists, in the order View, ViewUnify, ViewWebPDF, WebPDF2018.
            if (this.Viewer.Model.View != null)
            {
                this.Viewer.Model.View.Close();
            }
            if (this.Viewer.Model.ViewUnify != null)
            {
                this.Viewer.Model.ViewUnify.Close();
            }
            if (this.Viewer.Model.ViewWebPDF != null)
            {
                this.Viewer.Model.ViewWebPDF.Close();
            }
            if (this.Viewer.Model.WebPDF2018 != null)
            {
                this.Viewer.Model.WebPDF2018.Close();
            }
            return true;

        }

        public UserControl GetViewer()
        {
            return this.Viewer;
        }

        public bool GoTo(object dest)
        {
            // Dispatch rule shared by GoTo, GoToPage, Load, Print, ReLoad and GetSealCount: 多CA客户端
            // uses View, 省企业统一CA uses ViewUnify, 手机移动证书 uses WebPDF2018, and any other value falls
            // through to ViewWebPDF. CAType is read at call time rather than stored, so a change
            // after construction changes which viewer receives the call.
            if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
            {
                Viewer.Model.View.GoTo(dest);
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
            {
                Viewer.Model.ViewUnify.GoTo(dest);
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
            {
                Viewer.Model.WebPDF2018.GoTo(dest);
            }
            else
            {
                Viewer.Model.ViewWebPDF.GoTo(dest);
            }
            // Returns true whatever the viewer did with dest.
            return true;
        }

        public bool GoToPage(int page)
        {
            if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
            {
                Viewer.Model.View.GoToPage(page);
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
            {
                Viewer.Model.ViewUnify.GoToPage(page);
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
            {
                Viewer.Model.WebPDF2018.GoToPage(page);
            }
            else
            {
                Viewer.Model.ViewWebPDF.GoToPage(page);
            }
            return true;
        }

        public bool Load(Options opt)
        {
            if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
            {
                // The file name and read-only flag pass from Options unchanged, and the method
                // returns true once OpenFile returns.
                this.Viewer.Model.View.OpenFile(opt.FileName, opt.ReadOnly);
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
            {
                this.Viewer.Model.ViewUnify.OpenFile(opt.FileName, opt.ReadOnly);
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
            {
                this.Viewer.Model.WebPDF2018.OpenFile(opt.FileName, opt.ReadOnly);
            }
            else
            {
                this.Viewer.Model.ViewWebPDF.OpenFile(opt.FileName, opt.ReadOnly);
            }

            return true;
        }

        public bool Print()
        {
            if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
            {
                // Print and GetSealCount are the only dispatching members whose result comes from
                // the viewer, so a false from the viewer's Print reaches the caller.
                return this.Viewer.Model.View.Print();
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
            {
                return this.Viewer.Model.ViewUnify.Print();
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
            {
                return this.Viewer.Model.WebPDF2018.Print();
            }
            else
            {
                return this.Viewer.Model.ViewWebPDF.Print();
            }
        }

        public bool ReLoad()
        {
            if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
            {
                this.Viewer.Model.View.ReLoad();
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
            {
                this.Viewer.Model.ViewUnify.ReLoad();
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
            {
                this.Viewer.Model.WebPDF2018.ReLoad();
            }
            else
            {
                this.Viewer.Model.ViewWebPDF.ReLoad();
            }
            return true;
        }

        public bool Save()
        {
            // Like Close, Save ignores CAType and saves through every non-null viewer.
            if (this.Viewer.Model.View != null)
            {
                this.Viewer.Model.View.Save();
            }
            if (this.Viewer.Model.ViewUnify != null)
            {
                this.Viewer.Model.ViewUnify.Save();
            }
            if (this.Viewer.Model.ViewWebPDF != null)
            {
                this.Viewer.Model.ViewWebPDF.Save();
            }
            if (this.Viewer.Model.WebPDF2018 != null)
            {
                this.Viewer.Model.WebPDF2018.Save();
            }
            return true;
        }

        public bool SaveAs(string dest)
        {
            // Returns false without touching any viewer.
            return false;
        }

        public int GetSealCount()
        {
            if (SelectCA.CAType == SelectCA.CA方式类型.多CA客户端)
            {
                // Returns the count reported by the selected viewer only, with no summing across
                // viewers.
                return this.Viewer.Model.View.GetSealCount();
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.省企业统一CA)
            {
                return this.Viewer.Model.ViewUnify.GetSealCount();
            }
            else if (SelectCA.CAType == SelectCA.CA方式类型.手机移动证书)
            {
                return this.Viewer.Model.WebPDF2018.GetSealCount(); 
            }
            else
            {
                return this.Viewer.Model.ViewWebPDF.GetSealCount();
            }
        }
    }
}
