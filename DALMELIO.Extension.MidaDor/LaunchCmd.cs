/*
 * Sets up the signing extension at startup and, for bid-document solutions, copies settings from
 * the tender document into the bid document. Run sets the security and PDF providers and registers
 * the CamView.ocx signing control with regsvr32 when it is missing. It then attaches
 * ConverXml2DB.Handler to SQLite conversion and, for bid-document solutions only, attaches
 * SyncDataXmlHandler to data sync, and finally makes sure the temp cache folder exists. On each
 * sync the handler stores the CA choice, loads the tender Data.xml, and copies chapter visibility
 * in one of two ways: SyncTenderFileFormat with SyncSingleNode, or getTenderNode with
 * ChangeNodeListVisible. It then copies a fixed list of values for the project's industry and
 * discipline through Value and SynValue. The shared state is the static CA choice in CATypeClass
 * and CryptoHelper and the bid data document that DataModel reads and writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using DALMELIO.Core;
using DALMELIO.Core.Command;
using DALMELIO.Core.ViewModels;
using DALMELIO.Core.Util;
using DALMELIO.Extension.MidaDor.Command;
using DALMELIO.Extension.MidaDor.Util;
using DALMELIO.Core.Controls.MessageBox;
using DALMELIO.Core.Documents;
using DALMELIO.Core.Security;
using System.Diagnostics;
using System.Reflection;
using DALMELIO.Core.GEB7ServiceManager;

namespace DALMELIO.Extension.MidaDor
{
    /// <summary>
    /// Startup command that registers providers, the signing control and the data hooks.
    /// </summary>
    public class LaunchCmd : CommonCommand
    {
        /// <summary>
        /// Steps run in a fixed order: providers, then control registration, then event hooks, then
        /// the cache folder. A failed registration only shows a message, so the later steps still
        /// run.
        /// </summary>
        public override void Run()
        {
            SecurityHelper.SetProvider(new SecurityProvider());
            DocumentHelper.AddProvider(DocType.PDF, new DocumentHandleProvider());
            //判断注册
            if (!COMHelper.IsRegistered("3AF37DC1-9B07-402B-95F6-146C89092CFF"))
            {
                // The " /s" flag runs regsvr32 silently. It follows the quoted path in the same
                // argument string, so a folder with spaces stays one argument.
                string ocxpath = "\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Lib\CamView.ocx" + "\" /s";
                Process Proc = new Process();
                try
                {
                    Proc.StartInfo.FileName = "Regsvr32.exe";    //--设置要启动的程序名称
                    // With UseShellExecute set to true, setting any of these three redirects to
                    // true would make Start throw, so all three must stay false.
                    Proc.StartInfo.RedirectStandardInput = false;    //--不重定向输入
                    Proc.StartInfo.RedirectStandardOutput = false;   //不重定向输出
                    Proc.StartInfo.RedirectStandardError = false;    //不重定向出错            
                    // Verb only applies with shell execute, which the elevation needs.
                    Proc.StartInfo.Verb = "RunAs";
                    Proc.StartInfo.UseShellExecute = true;
                    // For an install folder D, the arguments read "D\Lib\CamView.ocx" /s, with the
                    // path in quotes and the flag after it.
                    Proc.StartInfo.Arguments = ocxpath;
                    Proc.Start();
                    // Blocks startup until regsvr32 finishes. A failed registration, like a failure
                    // to launch or a declined elevation, shows the message.
                    Proc.WaitForExit();
                    if (Proc.ExitCode != 0)
                    {
                        // The text of this exception is never shown. The catch below drops it and
                        // shows a fixed message.
                        throw new Exception("Regsvr32: " + Proc.ExitCode);
                    }
                    Proc.Close();
                }
                catch (Exception)
                {
                    // Run goes on after this message, so the SQLite hook, the sync hook and the
                    // cache folder are still set up.
                    MessageInfo.ShowFailInfo("签章插件CamView.ocx注册失败，请重新注册！");
                }
            }
            // This uses += with no matching -=, so running the command more than once adds the
            // handler again.
            SQLiteHelper.PostConverXml2DB += ConverXml2DB.Handler;
            // Only 投标文件制作 solutions get the sync handler. Every other solution type gets only the
            // SQLite conversion hook.
            if (SlnService.SlnType == SlnEnum.投标文件制作)
            {
                // 先移除事件，再订阅事件，避免重复保存数据
                SlnService.SyncDataXmlHanlder -= SyncDataXmlHandler;
                SlnService.SyncDataXmlHanlder += SyncDataXmlHandler;
            }
            // If TEMP is not set, GetEnvironmentVariable returns null and Path.Combine throws,
            // which ends Run at this point.
            string cacheTemp = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO");
            if (!Directory.Exists(cacheTemp))
            {
                // Creates %TEMP%\DALMELIO on the first run. Later runs find the folder and skip
                // this step.
                Directory.CreateDirectory(cacheTemp);
            }
        }

        /// <summary>
        /// An empty path reads the attribute from the tender section 示范文本/招标. Otherwise it reads
        /// attr under the given path. Returns null when the node is missing.
        /// </summary>
        private string Value(XmlDocument doc, string path, string attr)
        {
            // Both branches search relative to the document element, so paths leave out the root
            // name DALMELIO. A missing attribute gives an empty string, and null comes only from a
            // missing node.
            if (string.IsNullOrEmpty(path))
            {
                // For example, attr "分包条款号" selects 示范文本/招标/分包条款号 under the root and reads its
                // Value attribute.
                return (doc.DocumentElement.SelectSingleNode("示范文本/招标/" + attr) as XmlElement)?.GetAttribute("Value");
            }
            else
            {
                // Only trailing slashes are removed. Path "a/b/" with attr "c" becomes "a/b/c",
                // and so does path "a/b".
                return (doc.DocumentElement.SelectSingleNode($"{path.TrimEnd('/')}/{attr}") as XmlElement)?.GetAttribute("Value");
            }
        }

        /// <summary>
        /// Does nothing when the target node is absent.
        /// </summary>
        private void SynValue(XmlDocument doc, string path, string svalue)
        {
            (doc.DocumentElement.SelectSingleNode(path) as XmlElement)?.SetAttribute("Value", svalue);
        }

        /// <summary>
        /// Returns the text inside each {...} with any $ and surrounding spaces removed. For
        /// example, "{$a/b}=={x}" gives ["a/b", "x"].
        /// </summary>
        private List<string> GetPath(string expr)
        {
            var results = new List<string>();
            // Inside the character class, ^ after the first position is literal. A {...} group
            // that contains ^ or a nested brace therefore does not match and is left out.
            Regex reg = new Regex(@"\{([^\{^\}]*)\}");
            foreach (Match m in reg.Matches(expr))
            {
                // Uses the whole match and strips the braces. Every $ is removed, not just a
                // leading one, and Trim then drops the outer spaces, so "{ $a/b }" gives "a/b".
                results.Add(m.Value.Replace("{", "").Replace("}", "").Replace("$", "").Trim());
            }
            return results;
        }

        //节点的可见性
        private bool calNodeVisible(XmlNode node, XmlNode root)
        {
            // Starts as hidden and stays hidden unless an IsVisible attribute exists.
            bool curVisible = false;
            // For a non-element node such as text, Attributes is null and this line throws.
            // getTenderNode's catch then turns the whole search into not found.
            if (node.Attributes["IsVisible"] != null)
            {
                // When IsVisible_Expr is present it overrides the IsVisible value. IsVisible only
                // has to exist for the expression to be read.
                if (node.Attributes["IsVisible_Expr"] != null)
                {
                    // The text between the groups is never read, so every expression is an
                    // equality test. "{$设置/行业}=={房建市政}" gives ["设置/行业", "房建市政"], and the result is
                    // true when that node's Value under root equals 房建市政. A null root or a missing
                    // node throws.
                    List<string> pathList = GetPath((node as XmlElement).GetAttribute("IsVisible_Expr"));
                    // The expression must contain at least two {} groups: the first is an XPath
                    // whose Value is compared with the second group.
                    curVisible = root.SelectSingleNode(pathList[0]).Attributes["Value"].Value.Equals(pathList[1]);
                }
                else
                {
                    curVisible = ((node as XmlElement).GetAttribute("IsVisible")).ToBoolean();
                }
            }
            // A node with no IsVisible attribute counts as hidden.
            return curVisible;
        }

        //是否是按基准价下浮的方式
        private XmlNode getTenderNode(XmlNode node, XmlNode root = null)
        {
            // Depth-first, pre-order search for the first visible node whose Type or WordType is
            // 投标文件格式. It returns null when no such node exists or when anything throws.
            XmlNode rtnNode = null;
            try
            {
                // 找到按基准价格下浮节点
                if ((node.Attributes["Type"] != null && ((node as XmlElement).GetAttribute("Type").Equals("投标文件格式")))
                    || (node.Attributes["WordType"] != null && ((node as XmlElement).GetAttribute("WordType").Equals("投标文件格式"))))
                {
                    // A matching node that is hidden is not returned. The loop below still
                    // searches its children.
                    if (calNodeVisible(node, root))
                    {
                        return node;
                    }
                }
                // Children named Control are skipped, and hidden children are never entered, so a
                // match inside a hidden branch is not found.
                foreach (XmlNode child in node.ChildNodes)
                {
                    // Stops at the first child whose subtree yields a match.
                    if (child.Name != "Control" && calNodeVisible(child, root))
                    {
                        rtnNode = getTenderNode(child, root);
                    }
                    if (rtnNode != null)
                    {
                        break;
                    }
                }
            }
            catch
            {
                // Any exception, such as a bad visibility expression, counts as not found.
                rtnNode = null;
            }
            return rtnNode;
        }

        /// <summary>
        /// 改变指定投标文件格式投标函，商务标，技术标，一审查节点可视性
        /// </summary>
        /// <param name="bidderList">待改变的投标文件格式节点</param>
        /// <param name="tenderList">按基准价格下浮的投标文件格式节点</param>
        private void ChangeNodeListVisible(XmlNodeList bidderList, XmlNodeList tenderList)
        {
            // 改变指定
            foreach (XmlNode node in bidderList)
            {
                // Each bidder node is matched by Name against the whole tender tree. Its own
                // children are then handled the same way below.
                changeNodeVisible(node, tenderList);
                if (node.HasChildNodes)
                {
                    ChangeNodeListVisible(node.ChildNodes, tenderList);
                }
            }
        }
        //改变节点可视性
        private void changeNodeVisible(XmlNode bidderNode, XmlNodeList tenderList)
        {
            // When the match is found in a nested call, the return ends only that call. The
            // caller's loop goes on, so a later tender node with the same Name can set the
            // attribute again.
            foreach (XmlNode node in tenderList)
            {
                try
                {
                    // On a Name match the tender IsVisible is copied in lower case, so "True" is
                    // stored as "true".
                    if (bidderNode.GetValue("Name") == node.GetValue("Name"))
                    {
                        (bidderNode as XmlElement).SetAttribute("IsVisible", node.GetValue("IsVisible").ToLower());
                        return;
                    }
                    else if (node.HasChildNodes)
                    {
                        // Unmatched tender nodes are searched recursively, so a bidder node can
                        // match at any depth of the tender tree.
                        changeNodeVisible(bidderNode, node.ChildNodes);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs when the bid document's data XML is synced. It stores the CA choice, then copies
        /// visibility and settings from the tender document's Data.xml.
        /// </summary>
        private void SyncDataXmlHandler(object sender, EventArgs e)
        {
            // One try covers the whole handler. A failure at any step skips all later steps,
            // including the value copy, and is only logged.
            try
            {
                // 选择CA方式
                new DataModel("投标基本信息/投标人基本信息").SetValue("CA类型", CATypeClass.选择的CA方式, false);
                // Only 多CA客户端 stores the vendor, certificate serial and credit code from
                // CryptoHelper into 标书生成/接口信息.
                if (CATypeClass.选择的CA方式 == Extension.MidaDor.SelectCA.CA方式类型.多CA客户端)
                {
                    new DataModel("标书生成/接口信息").SetValue("统一CA客户端CA厂商", CryptoHelper.统一CA客户端CA厂商, false);
                    new DataModel("标书生成/接口信息").SetValue("统一CA客户端证书序列号", CryptoHelper.统一CA客户端证书序列号, false);
                    new DataModel("标书生成/接口信息").SetValue("统一CA客户端社会信用代码", CryptoHelper.统一CA客户端社会信用代码, false);
                }
                else if (CATypeClass.选择的CA方式 == Extension.MidaDor.SelectCA.CA方式类型.便利签)
                {
                    // For 便利签 the chosen vendor name is stored next to the CA type.
                    // SelectCA.CAType later reads this field to set CA_Code.
                    new DataModel("投标基本信息/投标人基本信息").SetValue("便利签CA类型", CATypeClass.RHCA_Name, false);
                }


                // 读取招标书目录下的数据文件
                string dataModelPath = Path.Combine(SlnService.CurrentSln.WordDir, @"招标书\GEFile\Data.xml");
                // The tender file is read from the solution's 招标书\GEFile folder under WordDir. A
                // missing 设置/行业 or 设置/专业 node in it throws further down, which lands in the catch.
                XmlDocument zDoc = new XmlDocument();
                // Throws if the tender Data.xml is missing, and the catch below then only logs the
                // error.
                zDoc.Load(dataModelPath);

                // 读取投标文件中的数据
                XmlDocument doc = new DataModel().GDoc();
                // 选择CA方式
                new DataModel("投标基本信息/投标人基本信息").SetValue("CA类型", CATypeClass.选择的CA方式, false);

                // The 房建市政 施工 combination syncs chapter visibility by name. Every other
                // combination uses the search for the first visible 投标文件格式 node.
                if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("房建市政") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("施工"))
                {
                    // 同步投标文件格式节点的可见性
                    XmlNodeList tenderZList = zDoc.SelectNodes("DALMELIO/示范文本/招标/Nodes/Node[@Type='投标文件格式']");
                    // The XPath selects only Node elements directly under 招标/Nodes whose Type is
                    // 投标文件格式.
                    for (int i = 0; i < tenderZList.Count; i++)
                    {
                        // Only tender format nodes marked visible are copied.
                        if (tenderZList[i].GetValue("IsVisible").ToSafeBoolean(false))//当前是否选择
                        {
                            // Selected from the document root, so the path includes DALMELIO,
                            // unlike the root-relative paths used by SynValue.
                            XmlNode tTenderList = doc.SelectSingleNode("DALMELIO/示范文本/投标");
                            if (tTenderList != null)
                            {
                                // SyncTenderFileFormat rethrows after logging. A failure here
                                // jumps to this handler's catch and skips the value copy region.
                                SyncTenderFileFormat(tenderZList[i], tTenderList);
                            }
                        }
                    }
                }
                else
                {
                    //投标文件格式：按基准价下浮
                    XmlNode tender = null;
                    // 投标文件格式
                    foreach (XmlNode node in zDoc.SelectNodes("DALMELIO/示范文本/招标/Nodes"))
                    {
                        // Only the result for the last Nodes element is kept.
                        tender = getTenderNode(node, zDoc.SelectSingleNode("DALMELIO"));
                    }
                    // Null means no visible 投标文件格式 node was found or the search threw. In that
                    // case no bid visibility is changed.
                    if (tender != null)
                    {
                        // 改变投标函节点可视性
                        if (new DataModel("示范文本/投标/商务标/Nodes").Node != null)
                        {
                            // Each section's child nodes are matched by Name against the children
                            // of the found tender node. Each DataModel is built twice, once for
                            // the null test and once for the call.
                            ChangeNodeListVisible(new DataModel("示范文本/投标/商务标/Nodes").Node.ChildNodes, tender.ChildNodes);
                        }
                        // 改变资格审查节点可视性
                        if (new DataModel("示范文本/投标/资格审查/Nodes").Node != null)
                        {
                            ChangeNodeListVisible(new DataModel("示范文本/投标/资格审查/Nodes").Node.ChildNodes, tender.ChildNodes);
                        }

                        // 改变技术标节点可视性
                        if (new DataModel("示范文本/投标/技术标/Nodes").Node != null)
                        {
                            ChangeNodeListVisible(new DataModel("示范文本/投标/技术标/Nodes").Node.ChildNodes, tender.ChildNodes);
                        }
                        // 改变投标文件节点可视性
                        if (new DataModel("示范文本/投标/投标文件/Nodes").Node != null)
                        {
                            ChangeNodeListVisible(new DataModel("示范文本/投标/投标文件/Nodes").Node.ChildNodes, tender.ChildNodes);
                        }
                    }
                }

                #region 数据同步
                // Each branch copies a fixed set of tender values for one industry and discipline.
                // Target nodes missing from the bid document are skipped.
                if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("房建市政") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("施工"))
                {
                    // 投标函附录表格
                    SynValue(doc, "示范文本/投标/商务标/投标函附录表格", Value(zDoc, "", "投标函附录表格"));
                    // 计划工期方式
                    SynValue(doc, "示范文本/投标/商务标/计划工期方式", Value(zDoc, "", "计划工期方式"));
                    // 缺陷责任期条款号
                    SynValue(doc, "示范文本/投标/商务标/缺陷责任期条款号", Value(zDoc, "", "缺陷责任期条款号"));
                    // 缺陷责任期约定内容
                    SynValue(doc, "示范文本/投标/商务标/缺陷责任期约定内容", Value(zDoc, "", "缺陷责任期约定内容"));
                    // 缺陷责任期备注
                    SynValue(doc, "示范文本/投标/商务标/缺陷责任期备注", Value(zDoc, "", "缺陷责任期备注"));
                    // 承包人履约担保金额条款号
                    SynValue(doc, "示范文本/投标/商务标/承包人履约担保金额条款号", Value(zDoc, "", "承包人履约担保金额条款号"));
                    // 承包人履约担保金额约定内容
                    SynValue(doc, "示范文本/投标/商务标/承包人履约担保金额约定内容", Value(zDoc, "", "承包人履约担保金额约定内容"));
                    // 承包人履约担保金额备注
                    SynValue(doc, "示范文本/投标/商务标/承包人履约担保金额备注", Value(zDoc, "", "承包人履约担保金额备注"));
                    // 分包条款号
                    SynValue(doc, "示范文本/投标/商务标/分包条款号", Value(zDoc, "", "分包条款号"));
                    // 分包约定内容
                    SynValue(doc, "示范文本/投标/商务标/分包约定内容", Value(zDoc, "", "分包约定内容"));
                    // 分包备注
                    SynValue(doc, "示范文本/投标/商务标/分包备注", Value(zDoc, "", "分包备注"));
                    // 逾期竣工违约金条款号
                    SynValue(doc, "示范文本/投标/商务标/逾期竣工违约金条款号", Value(zDoc, "", "逾期竣工违约金条款号"));
                    // 逾期竣工违约金计算方法
                    SynValue(doc, "示范文本/投标/商务标/逾期竣工违约金计算方法", Value(zDoc, "", "逾期竣工违约金计算方法"));
                    // 逾期竣工违约金备注
                    SynValue(doc, "示范文本/投标/商务标/逾期竣工违约金备注", Value(zDoc, "", "逾期竣工违约金备注"));
                    // 逾期竣工违约金最高限额条款号
                    SynValue(doc, "示范文本/投标/商务标/逾期竣工违约金最高限额条款号", Value(zDoc, "", "逾期竣工违约金最高限额条款号"));
                    // 逾期竣工违约金最高限额
                    SynValue(doc, "示范文本/投标/商务标/逾期竣工违约金最高限额", Value(zDoc, "", "逾期竣工违约金最高限额"));
                    // 逾期竣工违约金最高限额备注
                    SynValue(doc, "示范文本/投标/商务标/逾期竣工违约金最高限额备注", Value(zDoc, "", "逾期竣工违约金最高限额备注"));
                    // 预付款额度条款号
                    SynValue(doc, "示范文本/投标/商务标/预付款额度条款号", Value(zDoc, "", "预付款额度条款号"));
                    // 预付款额度百分比
                    SynValue(doc, "示范文本/投标/商务标/预付款额度百分比", Value(zDoc, "", "预付款额度百分比"));
                    // 预付款额度备注
                    SynValue(doc, "示范文本/投标/商务标/预付款额度备注", Value(zDoc, "", "预付款额度备注"));
                    // 质量保证金扣留百分比条款号
                    SynValue(doc, "示范文本/投标/商务标/质量保证金扣留百分比条款号", Value(zDoc, "", "质量保证金扣留百分比条款号"));
                    // 质量保证金扣留百分比约定内容
                    SynValue(doc, "示范文本/投标/商务标/质量保证金扣留百分比约定内容", Value(zDoc, "", "质量保证金扣留百分比约定内容"));
                    // 质量保证金扣留百分比备注
                    SynValue(doc, "示范文本/投标/商务标/质量保证金扣留百分比备注", Value(zDoc, "", "质量保证金扣留百分比备注"));
                    // 招标人要求投标人提供的商务文件其他资料
                    SynValue(doc, "示范文本/投标/商务标/招标人要求投标人提供的商务文件其他资料", Value(zDoc, "", "招标人要求投标人提供的商务文件其他资料"));
                    // 变更项目负责人和项目其他人员一体化平台限期登记天数
                    SynValue(doc, "示范文本/投标/资格审查/变更项目负责人一体化平台限期登记天数", Value(zDoc, "", "变更项目负责人一体化平台限期登记天数"));
                    // 变更项目负责人和项目其他人员职称变更登记限期天数
                    SynValue(doc, "示范文本/投标/资格审查/变更项目负责人人员证书登记限期天数", Value(zDoc, "", "变更项目负责人人员证书登记限期天数"));
                    // 招标人要求投标人提供的资格文件其他资料
                    SynValue(doc, "示范文本/投标/资格审查/招标人要求投标人提供的资格文件其他资料", Value(zDoc, "", "招标人要求投标人提供的资格文件其他资料"));
                    // Source and target names differ here, so the values are mapped by hand.
                    SynValue(doc, "示范文本/投标/资格审查/项目负责人变更违约金", Value(zDoc, "", "变更项目负责人缴纳违约金金额"));
                    // Like the lines above, each value is read from 示范文本/招标 in the tender file and
                    // written to the Value attribute of the bid node.
                    SynValue(doc, "示范文本/投标/资格审查/其他人员变更违约金", Value(zDoc, "", "变更项目其他人员缴纳违约金金额"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("房建市政") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("勘察"))
                {
                    // 工程勘察收费金额
                    SynValue(doc, "示范文本/投标/商务标/工程勘察收费金额", Value(zDoc, "", "工程勘察收费金额"));
                    // 工程勘察收费基准价
                    SynValue(doc, "示范文本/投标/商务标/工程勘察收费基准价", Value(zDoc, "", "工程勘察收费基准价"));
                    // 浮动幅度值
                    SynValue(doc, "示范文本/投标/商务标/浮动幅度值", Value(zDoc, "", "浮动幅度值"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("交通工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("普通公路施工"))
                {
                    // 建设规模
                    SynValue(doc, "示范文本/投标/商务标/项目规模", Value(zDoc, "", "建设规模"));
                    //计划工期方式
                    SynValue(doc, "示范文本/投标/商务标/计划工期方式", Value(zDoc, "", "计划工期方式"));
                    // The same value is written to two bid sections.
                    SynValue(doc, "示范文本/投标/投标报价和工程量清单/计划工期方式", Value(zDoc, "", "计划工期方式"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("交通工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("普通公路监理"))
                {
                    // 投标文件有效期
                    SynValue(doc, "示范文本/投标/商务标/递交投标文件截止时间", Value(zDoc, "", "投标文件有效期"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("交通工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("普通公路养护"))
                {
                    // 市名
                    SynValue(doc, "示范文本/投标/商务标/福建省某市", Value(zDoc, "", "市名"));
                    // 县名
                    SynValue(doc, "示范文本/投标/商务标/福建省某市某县", Value(zDoc, "", "县名"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("交通工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("高速公路交工竣工"))
                {
                    // 交工或竣工
                    SynValue(doc, "示范文本/投标/商务标/交工或竣工", Value(zDoc, "", "交工或竣工"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("房建市政") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("监理"))
                {
                    // Only this one field is copied for the 监理 discipline of 房建市政.
                    SynValue(doc, "示范文本/投标/商务标/是否要求投标人递交投标保证金", Value(zDoc, "", "是否要求投标人递交投标保证金"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("水利工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("施工"))
                {
                    // 计划工期类型
                    SynValue(doc, "示范文本/投标/商务标/计划工期类型", Value(zDoc, "", "计划工期类型"));
                    // 投标工期
                    SynValue(doc, "示范文本/投标/商务标/投标工期", Value(zDoc, "", "计划工期"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("水利工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("监理"))
                {
                    // 电子交易平台名称
                    SynValue(doc, "示范文本/投标/商务标/电子交易平台名称", Value(zDoc, "", "电子交易平台名称"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("水运工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("勘察设计"))
                {
                    // 勘察设计, 监理 and 试验监测 in 水运工程 each copy the same single field, 投标报价其他说明, in
                    // separate branches.
                    SynValue(doc, "示范文本/投标/商务标/投标报价其他说明", Value(zDoc, "", "投标报价其他说明"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("水运工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("监理"))
                {
                    SynValue(doc, "示范文本/投标/商务标/投标报价其他说明", Value(zDoc, "", "投标报价其他说明"));
                }
                else if (zDoc.SelectSingleNode("DALMELIO/设置/行业").Attributes["Value"].Value.Equals("水运工程") && zDoc.SelectSingleNode("DALMELIO/设置/专业").Attributes["Value"].Value.Equals("试验监测"))
                {
                    SynValue(doc, "示范文本/投标/商务标/投标报价其他说明", Value(zDoc, "", "投标报价其他说明"));
                }
                #endregion

            }
            catch (Exception ex)
            {
                // Only the exception message is logged. Changes already made to doc by this point
                // stay in place.
                GEB7Logger.Error("SyncDataXmlHandler:" + ex.Message);
            }
        }
        /// <summary>
        /// 投标文件格式：待修改实质性内容同步
        /// </summary>
        /// <param name="zDataMode"></param>
        /// <param name="tDataMode"></param>
        private void SyncTenderFileFormat(XmlNode zDataMode, XmlNode tDataMode)
        {
            try
            {
                // tDataMode is the bid 示范文本/投标 node, and zDataMode is one 投标文件格式 node from the
                // tender file.
                if (zDataMode == null || tDataMode == null || !zDataMode.HasChildNodes || !tDataMode.HasChildNodes)
                {
                    // The message ends up as the parameter name, and the exception is rethrown to
                    // the caller after logging.
                    throw new ArgumentNullException("参数有误，不能同步");
                }
                // Only these two chapter names are synced. Tender children with any other Name are
                // ignored.
                string str1 = "第1节 资格文件", str2 = "第2节 商务文件";
                // zff1 or zff2 is null when the bid lacks that chapter. SyncSingleNode then throws
                // on it internally and returns false.
                XmlNode zff1 = tDataMode.SelectSingleNode("资格审查/Nodes/Node[@Name='" + str1 + "']");
                XmlNode zff2 = tDataMode.SelectSingleNode("商务标/Nodes/Node[@Name='" + str2 + "']");
                // A child with no Name attribute, or one that is not an element, makes this loop
                // throw. The error is logged and rethrown.
                foreach (XmlNode itemZDataMode in zDataMode)
                {
                    if (itemZDataMode.Attributes["Name"].Value.Equals(str1))
                    {
                        // The bool result is not checked, so a failed chapter sync does not stop
                        // the other chapter.
                        SyncSingleNode(zff1, itemZDataMode);
                    }
                    else if (itemZDataMode.Attributes["Name"].Value.Equals(str2))
                    {
                        SyncSingleNode(zff2, itemZDataMode);
                    }
                }
            }
            catch (Exception ex)
            {
                GEB7Logger.Error("SyncTenderFileFormat" + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// 同步
        /// </summary>
        /// <param name="bidderNode">待选中的模型</param>
        /// <param name="tenderNode">选中的模型</param>
        /// <returns></returns>
        private bool SyncSingleNode(XmlNode bidderNode, XmlNode tenderNode)
        {
            //1.设置子节点选中关系【第1节。。。，第9节。。。】
            try
            {
                // Walks the bid chapter's children. The tender chapter is only queried by Name.
                foreach (XmlNode item in bidderNode.ChildNodes)
                {
                    // The cast throws for a child that is not an element. The catch then returns
                    // false and leaves the remaining children unchanged.
                    if (((XmlElement)item).Name.Equals("Node"))
                    {
                        var temname = new DataModel(item).GetValue("Name").ToSafeString();
                        XmlNode tileZ = tenderNode.SelectSingleNode("Node[@Name='" + temname + "']");
                        // Looks up the node again by Name inside the bid chapter. With unique
                        // names this is item itself.
                        XmlNode tile = bidderNode.SelectSingleNode("Node[@Name='" + temname + "']");
                        if (tileZ == null)
                        {
                            // A bid node with no counterpart in the tender chapter is hidden.
                            new DataModel(tile).SetValue("IsVisible", false, false);
                            continue;
                        }
                        bool valueZ = tileZ.GetValue("IsVisible").ToSafeBoolean(false);
                        bool value = new DataModel(tile).GetValue("IsVisible").ToSafeBoolean(false);
                        // Writes only when the values differ. For example, tender true with bid
                        // false sets the bid node to true.
                        if (value != valueZ)
                        {
                            new DataModel(tile).SetValue("IsVisible", valueZ, false);
                        }
                    }
                }
                // Reached only when every child was handled without an exception.
                return true;
            }
            catch (Exception)
            {
                // Changes made to earlier children before the exception stay in place.
                return false;
            }
        }
    }
}
