using DALMELIO.Core;
using DALMELIO.Core.Commanding;
using DALMELIO.Core.Controls;
using DALMELIO.Core.Util;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.WorkPad;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using DALMELIO.Extension.MidaDor.Util;
using MessageBox = DALMELIO.Core.Controls.MessageBox;
namespace DALMELIO.Extension.MidaDor
{
    public class Commands
    {
        public ICommand GetCommand(string name)
        {
            if (dict.ContainsKey(name))
            {
                return dict[name];
            }
            return null;
        }

        public void AddCommand(string name, ICommand command)
        {
            dict.Add(name, command);
        }

        public Dictionary<string, ICommand> dict = new Dictionary<string, ICommand>();
        public Commands()
        {
            #region 标段切换
            this.AddCommand("选择标段", new RelayCommand(
              new RelayCommand.Action((sender) =>
              {
                  UserControl c = new SelectedBid();
                  GEB7ServiceManager.WorkBenchService.ActiveWorkbenchPad = c;
              }), () =>
              {
                  return new DataModel("设置").GetValue("是否多标段").ToSafeBoolean();
              }));
            #endregion
            #region 获取报建信息
            this.AddCommand("获取报建信息", new RelayCommand(
             new RelayCommand.Action((sender) =>
             {
                 try
                 {
                     GEB7ServiceManager.SlnService.SaveSln();
                     if (new DataModel("获取报建信息").Node == null)
                     {
                         MessageBox.MessageInfo.Warning("没有配置报建信息接口内容，请检查!");
                         return;
                     }

                     if (!(GEB7ServiceManager.WorkBenchService.ActiveWorkbenchPad is WorkPad.InterfaceParasOneBid))
                     {
                         if (GEB7ServiceManager.WorkBenchService.Cache.ContainsKey("InterfaceParasOneBid"))
                         {
                             GEB7ServiceManager.WorkBenchService.Cache["InterfaceParasOneBid"] = null;
                             GEB7ServiceManager.WorkBenchService.Cache.Remove("InterfaceParasOneBid");
                         }
                         string Key = string.Empty;
                         string Url = string.Empty;
                         string ClassName = string.Empty;
                         DataModel dm = null;
                         if (GEB7ServiceManager.SlnService.SlnType == SlnEnum.投标文件制作)
                         {
                             dm = new DataModel("投标基本信息/投标人基本信息");
                         }
                         else
                         {
                             dm = new DataModel("基本信息/项目情况");
                         }
                         //判断CA类型
                         string CaType = dm.GetValue("CA类型").ToSafeString();
                         if (CaType == "瑞证通")
                         {
                             Key = DALMELIO.Extension.MidaDor.Util.CryptoHelper_FJCA.GetCAName(null, "CAPICOM_DIGITAL_SIGNATURE_KEY_USAGE");
                         }
                         else if (CaType == "多CA客户端")
                         {
                             Key = DALMELIO.Extension.MidaDor.Util.CryptoHelper.GetCAName(null, null);
                         }
                         else if (CaType == "手机移动证书")
                         {
                             Key = DALMELIO.Extension.MidaDor.Util.CryptoHelper_Telphone.GetCAName();
                         }
                         else if (CaType == "省企业统一CA")
                         {
                             Key = DALMELIO.Extension.MidaDor.Util.CryptoHelper_MidaDorSQYTYCA.GetCAName();
                         }
                         else if (CaType == "便利签")
                         {
                             DALMELIO.Extension.MidaDor.Util.CryptoHelper_MidaDorRH.InitServer(SelectCA.CA_Code);
                             Key = DALMELIO.Extension.MidaDor.Util.CryptoHelper_MidaDorRH.GetCAName();
                         }

                         if (string.IsNullOrEmpty(Key))
                         {
                             MessageBox.MessageInfo.ShowFailInfo("请检查是否插入正确的CA锁或是否扫码正确！");
                             return;
                         }
                         if (Key.Contains("（") && Key.Substring(Key.Length - 1, 1) == "）")
                         {
                             Key = Key.Substring(0, Key.LastIndexOf("（"));
                         }

                         frmAreaSelect f = new frmAreaSelect();
                         bool cancelled = f.ShowDialog() == System.Windows.Forms.DialogResult.Cancel;
                         f.Dispose();
                         if (cancelled)
                         {
                             MessageBox.MessageInfo.ShowFailInfo("请选择地区！");
                             return;
                         }
                         string Area= WorkPad.InterfaceParasOneBid.Area;
                         XmlNode urlNode = new DataModel("获取报建信息").Node.SelectSingleNode("URL");
                         if (Area == "福建")
                         {
                             Url = urlNode.GetSafeAttributeValue("Value");
                         }
                         else
                         {
                             Url = urlNode.GetSafeAttributeValue("PTValue");
                         }
                         XmlNode argsNode = new DataModel("获取报建信息").Node.SelectSingleNode("Args");
                         string Industry = argsNode.GetSafeAttributeValue("Industry");
                         string Profession = argsNode.GetSafeAttributeValue("Profession");
                         if (Area != "福建")
                         {
                             DataModel dmSZ = new DataModel("设置");
                             if (dmSZ.GetValue("行业").ToSafeString() == "房建市政")
                             {
                                 if (dmSZ.GetValue("专业").ToSafeString() == "勘察" || dmSZ.GetValue("专业").ToSafeString() == "建筑工程设计" || dmSZ.GetValue("专业").ToSafeString()== "市政工程设计" || dmSZ.GetValue("专业").ToSafeString() == "园林绿化")
                                 {

                                     Industry = argsNode.GetSafeAttributeValue("PTIndustry");
                                     Profession = argsNode.GetSafeAttributeValue("PTProfession");
                                 }
                             }
                         }
                         
                         object[] args = new object[]{
                             Key,
                             "123",
                             Industry,
                             Profession
                        };
                         ClassName = new DataModel("获取报建信息").Node.SelectSingleNode("ClassName").GetSafeAttributeValue("Value");
                         string Methodname = new DataModel("获取报建信息").Node.SelectSingleNode("Methodname").GetSafeAttributeValue("Value");
                         dynamic o = WSHelper.InvokeWebService(Url, ClassName, Methodname, args);
                         string code = o.code;
                         if (code == "200")
                         {

                             bool b = true;
                             foreach (object obj in o.bidPackageInfoList)
                             {
                                 b = false;
                                 break;
                             }
                             if (b)
                             {
                                 MessageBox.MessageInfo.ShowFailInfo("报建信息为空！");
                                 return;
                             }
                             UserControl ru = new WorkPad.InterfaceParasOneBid(o, "标段招标");
                             GEB7ServiceManager.WorkBenchService.ActiveWorkbenchPad = ru;
                             GEB7ServiceManager.WorkBenchService.Cache.Clear();
                             GEB7ServiceManager.WorkBenchService.Cache.Add("InterfaceParasOneBid", ru);
                         }
                         else
                         {
                             MessageBox.MessageInfo.ShowFailInfo("报建信息获取失败 ,错误代码：" + code);
                         }
                     }
                 }
                 catch (Exception ec)
                 {
                     MessageBox.MessageInfo.ShowFailInfo("获取报建信息失败！" + ec.Message);
                     GEB7Logger.Error("获取报建信息失败！" + ec.Message);
                     return;
                 }
                 
             }), () =>
             {
                 return true;
             }));
            #endregion
        }
    }
}
