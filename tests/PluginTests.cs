/*
 * Runs the extension's launch and close commands and its security-provider steps over the sample
 * solution, then inspects what was persisted: the saved GEFile/Data.xml, a SQLite database built
 * from a cost XML, the CA method derived from stored values, and the bill tamper check. LaunchCmd
 * runs before any save or SQLite step because it registers the security provider and the
 * ConverXml2DB hook, and CloseCmd removes the hook again, so tests pair the two. SavedData and
 * Attr read the results back from disk with XPath under the DALMELIO root.
 */
using System;
using System.IO;
using System.Xml;
using DALMELIO.Core;
using DALMELIO.Core.GEB7ServiceManager;
using DALMELIO.Core.Security;
using DALMELIO.Core.Util;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor;
using DALMELIO.Extension.MidaDor.Command;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DALMELIO.Tests
{
    [Collection("Sln")]
    public class PluginTests
    {
        /// <summary>
        /// Reads Data.xml straight from the solution folder, so only what SaveSln actually wrote is
        /// seen.
        /// </summary>
        static XmlDocument SavedData(string dir)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "GEFile", "Data.xml"));
            return doc;
        }

        /// <summary>
        /// When the XPath matches nothing the cast gives null and GetAttribute throws
        /// NullReferenceException, which fails the test instead of comparing an empty string.
        /// </summary>
        static string Attr(XmlDocument doc, string path, string name = "Value")
            => ((XmlElement)doc.SelectSingleNode("DALMELIO/" + path)).GetAttribute(name);

        [Fact]
        public void LaunchRegistersProvidersAndHooksAndCloseRemovesThem()
        {
            TestSln.Open();
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured during launch and restored in finally, so a throwing Run
            // cannot leave the console redirected for later tests.
            Console.SetOut(output);
            try { new LaunchCmd().Run(); } finally { Console.SetOut(console); }
            Assert.DoesNotContain("CamView.ocx", output.ToString());
            Assert.IsType<SecurityProvider>(SecurityHelper.Provider);
            Assert.True(Directory.Exists(Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "DALMELIO")));
            Assert.Contains(ConverXml2DB.Handler, SQLiteHelper.PostConverXml2DB.GetInvocationList());
            new CloseCmd().Run();
            // Once its last handler is removed the delegate field may be null, hence the
            // null-conditional call and the empty array fallback.
            Assert.DoesNotContain(ConverXml2DB.Handler, SQLiteHelper.PostConverXml2DB?.GetInvocationList() ?? new Delegate[0]);
        }

        [Fact]
        public void SavingABidSyncsChapterVisibilityValuesAndCAMethod()
        {
            string dir = TestSln.Open();
            new LaunchCmd().Run();
            // The static CA method is set after launch and before saving; the save must write it
            // into the bidder's CA类型 value.
            CATypeClass.选择的CA方式 = SelectCA.CA方式类型.手机移动证书;
            SlnService.SaveSln();
            new CloseCmd().Run();

            XmlDocument doc = SavedData(dir);
            Assert.Equal("手机移动证书", Attr(doc, "投标基本信息/投标人基本信息/CA类型"));
            Assert.Equal("表格一", Attr(doc, "示范文本/投标/商务标/投标函附录表格"));
            Assert.Equal("50000", Attr(doc, "示范文本/投标/资格审查/项目负责人变更违约金"));
            // Values are compared as exact strings, so the casing of "False" here and "true" below
            // matters.
            Assert.Equal("False", Attr(doc, "示范文本/投标/资格审查/Nodes/Node/Node[@Name='类似项目业绩']", "IsVisible"));
            Assert.Equal("true", Attr(doc, "示范文本/投标/商务标/Nodes/Node/Node[@Name='投标函']", "IsVisible"));
        }

        [Fact]
        public void SyncFollowsTheVisibleFormatChosenByExpressionAndCopiesTheIndustryValue()
        {
            string dir = TestSln.Open();
            string tender = Path.Combine(dir, "招标书", "GEFile", "Data.xml");
            // The tender data holds two hidden formats whose IsVisible_Expr compares 计价方式; with
            // 计价方式 = 下浮 only 格式二's expression holds, so its 投标函 value false, not 格式一's true, must
            // reach the bid.
            File.WriteAllText(tender, @"<DALMELIO><设置><行业 Value='交通工程'/><专业 Value='普通公路监理'/><计价方式 Value='下浮'/></设置>
<示范文本><招标><投标文件有效期 Value='90日'/><Nodes>
  <Node Name='格式一' Type='投标文件格式' IsVisible='false' IsVisible_Expr='{$设置/计价方式}=={综合评分}'><Node Name='投标函' IsVisible='true'/></Node>
  <Node Name='格式二' Type='投标文件格式' IsVisible='false' IsVisible_Expr='{$设置/计价方式}=={下浮}'><Node Name='投标函' IsVisible='false'/></Node>
</Nodes></招标></示范文本></DALMELIO>");
            // The deadline is cleared first so the asserted "90日" can only have come from the
            // tender's 投标文件有效期.
            new DataModel("示范文本/投标/商务标").SetValue("递交投标文件截止时间", "");
            new LaunchCmd().Run();
            SlnService.SaveSln();
            new CloseCmd().Run();

            XmlDocument doc = SavedData(dir);
            Assert.Equal("90日", Attr(doc, "示范文本/投标/商务标/递交投标文件截止时间"));
            Assert.Equal("false", Attr(doc, "示范文本/投标/商务标/Nodes/Node/Node[@Name='投标函']", "IsVisible"));
            // 已标价工程量清单 is absent from the tender data, so it must keep its own visible value
            // rather than be hidden by the sync.
            Assert.Equal("true", Attr(doc, "示范文本/投标/商务标/Nodes/Node/Node[@Name='已标价工程量清单']", "IsVisible"));
        }

        [Fact]
        public void SyncWithoutTenderDataIsLoggedNotThrown()
        {
            string dir = TestSln.Open();
            // With the tender data deleted the save must still complete, and the CA method must
            // still be written.
            File.Delete(Path.Combine(dir, "招标书", "GEFile", "Data.xml"));
            CATypeClass.选择的CA方式 = SelectCA.CA方式类型.省企业统一CA;
            new LaunchCmd().Run();
            SlnService.SaveSln();
            new CloseCmd().Run();
            Assert.Equal("省企业统一CA", Attr(SavedData(dir), "投标基本信息/投标人基本信息/CA类型"));
        }

        [Fact]
        public void SQLiteStepBuildsTheDatabaseAndMergesCostRowsByName()
        {
            string dir = TestSln.Open();
            new LaunchCmd().Run();
            // The step element names the cost XML as Source and the database as Dest; the handler
            // is made by the provider launch registered, with the solution folder as base.
            var step = new XmlDocument { InnerXml = "<Item Type='SQLite' Source='" + Path.Combine(dir, "清单", "造价.xml") + "' Dest='" + Path.Combine(dir, "造价.db") + "'/>" };
            string msg = "";
            Assert.True(SecurityHelper.Provider.CreateHandler(step.DocumentElement, new DataModel("标书生成/接口信息"), dir).Execute(ref msg));
            new CloseCmd().Run();

            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(dir, "造价.db")))
            {
                connection.Open();
                var command = connection.CreateCommand();
                // The underscored table must hold exactly two rows, sorted by XMMC with SQLite's
                // default binary comparison of the text; the second must carry JE 150 and PID -1.
                command.CommandText = "select XMMC, JE, PID from '_GCZJWJ/GCZJZC/DXGC/DWGC/CSXM/CSFBGC/ZJCS/ZJCSXM' order by XMMC";
                using (var reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("夜间施工增加费", reader.GetString(0));
                    Assert.True(reader.Read());
                    Assert.Equal("安全文明施工费", reader.GetString(0));
                    Assert.Equal(150, reader.GetDouble(1));
                    Assert.Equal(-1, reader.GetInt64(2));
                    Assert.False(reader.Read());
                }
                command.CommandText = "select count(*) from 'GCZJWJ/GCZJZC/DXGC/DWGC/CSXM/CSFBGC/ZJCS/ZJCSXM' t join 'GCZJWJ/GCZJZC/DXGC/DWGC/CSXM/CSFBGC/ZJCS' p on t.PID = p.ID";
                // ExecuteScalar returns count(*) as a boxed long, so the expected value must be
                // 3L; an int 3 would not compare equal.
                Assert.Equal(3L, command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Each row stores a CA类型 and a vendor name, then expects the derived method and vendor
        /// code; "其他" and an empty value fall back to the same method, and the 招标文件制作 row reads
        /// from 基本信息/项目情况.
        /// </summary>
        [Theory]
        [InlineData(SlnEnum.投标文件制作, "投标基本信息/投标人基本信息", "多CA客户端", "", SelectCA.CA方式类型.多CA客户端, null)]
        [InlineData(SlnEnum.投标文件制作, "投标基本信息/投标人基本信息", "手机移动证书", "", SelectCA.CA方式类型.手机移动证书, null)]
        [InlineData(SlnEnum.投标文件制作, "投标基本信息/投标人基本信息", "省企业统一CA", "", SelectCA.CA方式类型.省企业统一CA, null)]
        [InlineData(SlnEnum.投标文件制作, "投标基本信息/投标人基本信息", "便利签", "首众CA", SelectCA.CA方式类型.便利签, "SOZONE")]
        [InlineData(SlnEnum.投标文件制作, "投标基本信息/投标人基本信息", "便利签", "西部CA", SelectCA.CA方式类型.便利签, "KINSEC")]
        [InlineData(SlnEnum.招标文件制作, "基本信息/项目情况", "便利签", "瑞术CA", SelectCA.CA方式类型.便利签, "FJREACH")]
        [InlineData(SlnEnum.投标文件制作, "投标基本信息/投标人基本信息", "其他", "", SelectCA.CA方式类型.瑞证通, null)]
        [InlineData(SlnEnum.投标文件制作, "投标基本信息/投标人基本信息", "", "", SelectCA.CA方式类型.瑞证通, null)]
        public void CATypeFollowsTheStoredMethod(SlnEnum type, string path, string stored, string vendor, SelectCA.CA方式类型 expected, string code)
        {
            TestSln.Open(type);
            new DataModel().SetValue("基本信息", "");
            new DataModel("基本信息").SetValue("项目情况", "");
            // The bidder path is preset to 多CA客户端, so the 招标文件制作 row only passes if that solution
            // type reads its own path instead.
            new DataModel("投标基本信息/投标人基本信息").SetValue("CA类型", "多CA客户端");
            new DataModel(path).SetValue("CA类型", stored);
            new DataModel(path).SetValue("便利签CA类型", vendor);
            // CA_Code is static and is reset before each row; CAType must be read first, and rows
            // without a vendor expect the code to stay empty.
            SelectCA.CA_Code = "";
            Assert.Equal(expected, SelectCA.CAType);
            Assert.Equal(code ?? "", SelectCA.CA_Code);
        }

        [Fact]
        public void CATypeWithoutADataFileIs瑞证通()
        {
            // A solution without a folder has no data file, and CAType must still give a value
            // instead of throwing.
            SlnService.CurrentSln = new Sln(null);
            Assert.Equal(SelectCA.CA方式类型.瑞证通, SelectCA.CAType);
        }

        /// <summary>
        /// Opens the solution, lets change alter the 清单 folder, feeds answer through Console.In,
        /// then calls Excute; any given argument is replaced by the bill's path, and none means an
        /// empty argument list.
        /// </summary>
        static bool CheckBQ(string answer, Action<string> change, params object[] args)
        {
            string dir = TestSln.Open();
            change?.Invoke(Path.Combine(dir, "清单"));
            Console.SetIn(new StringReader(answer));
            return new CheckBQItem().Excute(args.Length == 0 ? args : new object[] { Path.Combine(dir, "清单", "投标清单.xml") });
        }

        static string Tampered => new DataModel("标书生成/接口信息").GetValue("清单是否被篡改");

        [Fact]
        public void CheckBQAcceptsAnUntamperedBill()
        {
            // An untouched bill passes without needing an answer and records "false".
            Assert.True(CheckBQ("", null, "bill"));
            Assert.Equal("false", Tampered);
        }

        [Theory]
        [InlineData("y", true)]
        [InlineData("", false)]
        public void CheckBQAsksAboutATamperedBill(string answer, bool expected)
        {
            // Appending one space breaks the bill's match; "y" accepts it and records "true",
            // while an empty answer refuses it and leaves the value empty.
            Assert.Equal(expected, CheckBQ(answer, d => File.AppendAllText(Path.Combine(d, "投标清单.xml"), " "), "bill"));
            Assert.Equal(expected ? "true" : "", Tampered);
        }

        [Fact]
        public void CheckBQRefusesAMissingOrUnreadableSignatureAndNoArgument()
        {
            // A deleted or unreadable signature file fails even when the answer is "y", and
            // nothing is recorded; calling without an argument also fails.
            Assert.False(CheckBQ("y", d => File.Delete(Path.Combine(d, "工程量清单", "密文请勿动.txt")), "bill"));
            Assert.False(CheckBQ("y", d => File.WriteAllText(Path.Combine(d, "工程量清单", "密文请勿动.txt"), "不是签名"), "bill"));
            Assert.Equal("", Tampered);
            Assert.False(CheckBQ("y", null));
        }
    }
}
