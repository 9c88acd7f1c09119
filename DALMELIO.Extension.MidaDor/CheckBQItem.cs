using DALMELIO.Core.Command;
using DALMELIO.Core.Commanding;
using DALMELIO.Core.Controls;
using DALMELIO.Core.Documents;
using DALMELIO.Core.Util;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.WorkPad;
using DALMELIO.Template;
using System;
using System.IO;
using DALMELIO.Core;
using MessageBox = DALMELIO.Core.Controls.MessageBox;
namespace DALMELIO.Extension.MidaDor
{
    public class CheckBQItem : BusinessCommand
    {
        public CheckBQItem()
            : base()
        {
        }
        public override bool Excute(object[] args)
        {
            try
            {
                string file=args[0].ToString();
                return Check(file);
            }
            catch(Exception ex)
            {
                GEB7Logger.Error("验证清单 Excute:" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 检查是否被修改
        /// </summary>
        /// <returns></returns>
        public bool Check(string BQFile)
        {
            string szFile = Path.Combine(Path.GetDirectoryName(BQFile), "工程量清单", "密文请勿动.txt");
            if (!File.Exists(szFile))
            {
                MessageBox.MessageInfo.ShowFailInfo("清单文件结构不正确，请检查清单后重新导入！");
                return false;
            }
            string szSign = string.Empty;
            using (StreamReader sr = new StreamReader(szFile))
            {
                string line;
                // 从文件逐行读取，直到文件的末尾 
                while ((line = sr.ReadLine()) != null)
                {
                    szSign += line;
                }
            }
            // 其次，获取清单文件的md5码
            string szMD5 = FileHelper.GetMD5HashFromFile(BQFile, true);
            // 最后，验证md5+密文 是否一致
            GGFWSignAPI.GGFWSign ggSignAPI = new GGFWSignAPI.GGFWSign();
            string szPublicKey = "YOUR_BQ_PUBLIC_KEY";
            int iResult = ggSignAPI.SignVerify(szMD5, szSign, szPublicKey);
            if (iResult == 0)
            {
                // 检测到清单被恶意修改
                string szMsg = "检测到您导入的投标清单文件发生了篡改，使用篡改后的清单进行投标将有被废标的风险，是否继续导入？";
                bool retb = false;
                MessageBox.MessageInfo.Question(szMsg, () => { new DataModel("标书生成/接口信息").SetValue("清单是否被篡改", "true"); retb = true; }, null);
                return retb;
            }
            else if (iResult != 0 && iResult != 1) // iResult=0 表示验证失败
            {
                // 检测到清单文件校验不通过
                string szMsg = "清单验证不通过，无法导入，请联系计价软件公司";
                MessageBox.MessageInfo.ShowFailInfo(szMsg);
                return false;
            }
            new DataModel("标书生成/接口信息").SetValue("清单是否被篡改", "false");
            return true;
        }
    }
}
