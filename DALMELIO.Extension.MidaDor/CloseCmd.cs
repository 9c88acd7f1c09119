using DALMELIO.Core.Command;
using DALMELIO.Core.Documents;
using DALMELIO.Core.Util;

namespace DALMELIO.Extension.MidaDor
{
    public class CloseCmd : CommonCommand
    {
        public override void Run()
        {

            DocumentHelper.RemoveProvider(DocType.PDF);
            SQLiteHelper.PostConverXml2DB -= ConverXml2DB.Handler;
          
        }
    }
}
