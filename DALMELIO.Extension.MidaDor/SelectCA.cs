/*
 * Decides how a signing CA is chosen. The CAType property reads a saved CA type name from the
 * current solution's data model, and SelectCAType asks the user through dialogs. CA_Code is
 * updated only as a side effect of reading CAType when the saved type is 便利签.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DALMELIO.Core;
using DALMELIO.Core.ViewModels;
using DALMELIO.Core.GEB7ServiceManager;

namespace DALMELIO.Extension.MidaDor
{
    public static  class SelectCA
    {
        /// <summary>
        /// 方式类型
        /// </summary>
        public enum CA方式类型
        {
            瑞证通,
            多CA客户端,
            手机移动证书,
            省企业统一CA,
            便利签,
            空
        }

        /// <summary>
        /// CA接口商厂家标识
        /// </summary>
        public static string CA_Code = "";
        public static string RhCA_Name = "";

        /// <summary>
        /// 选择的CA类型
        /// </summary>
        public static CA方式类型 CAType
        {
            get
            {
                // 瑞证通 is returned when there is no data file, when the value is empty, or when it
                // matches none of the names below.
                CA方式类型 caType = CA方式类型.瑞证通;
                DataModel dataModel = null;
                if (SlnService.CurrentSln.WordDir != null && File.Exists(SlnService.CurrentSln.GetDataPath()))
                {
                    // Bidding-document solutions keep the CA type under 投标基本信息/投标人基本信息; all others
                    // keep it under 基本信息/项目情况.
                    if (SlnService.SlnType == SlnEnum.投标文件制作)
                    {
                        dataModel = new DataModel("投标基本信息/投标人基本信息");
                    }
                    else
                    {
                        dataModel = new DataModel("基本信息/项目情况");
                    }
                    if (!dataModel.GetValue("CA类型").Equals(string.Empty))
                    {
                        if (dataModel.GetValue("CA类型").ToString() == "多CA客户端")
                        {
                            caType = CA方式类型.多CA客户端;
                        }
                        else if (dataModel.GetValue("CA类型").ToString() == "手机移动证书")
                        {
                            caType = CA方式类型.手机移动证书;
                        }
                        else if (dataModel.GetValue("CA类型").ToString() == "省企业统一CA")
                        {
                            caType = CA方式类型.省企业统一CA;
                        }
                        else if (dataModel.GetValue("CA类型").ToString() == "便利签")
                        {
                            // An unmatched 便利签CA类型 leaves CA_Code at its previous value. For
                            // example, after 西部CA, a later unknown name keeps KINSEC.
                            switch (dataModel.GetValue("便利签CA类型").ToString())
                            {
                                case "首众CA": CA_Code = "SOZONE";break;
                                case "西部CA": CA_Code = "KINSEC";break;
                                case "瑞术CA": CA_Code = "FJREACH";break;
                            }
                            caType = CA方式类型.便利签;
                        }
                        else { caType = CA方式类型.瑞证通; }
                    }
                }
                return caType;
            }
        }

        /// <summary>
        /// CA方式选择弹窗
        /// </summary>
        /// <returns></returns>
        public static CA方式类型 SelectCAType()
        {
            frmSelect frmSelect = new frmSelect();
            // Cancel on either dialog returns 空. The second dialog appears only for 便利签, and its
            // result is not read here; the first dialog's CAType is returned.
            if (frmSelect.ShowDialog() == DialogResult.Cancel) { return CA方式类型.空; }
            if (frmSelect.CAType == CA方式类型.便利签)
            {
                frmRHSelect frmRHSelect = new frmRHSelect();
                if (frmRHSelect.ShowDialog() == DialogResult.Cancel)
                {
                    return CA方式类型.空;
                }                
            }
            return frmSelect.CAType;
        }
    }
}
