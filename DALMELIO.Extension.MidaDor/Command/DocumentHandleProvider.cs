/*
 * Gives the host a new DocumentHandle, and with it a new Main viewer, on each CreateHandler call.
 */
using DALMELIO.Core.Documents;

namespace DALMELIO.Extension.MidaDor.Command
{
    public class DocumentHandleProvider : IDocumentHandleProvider
    {
        public IDocumentHandler CreateHandler()
        {
            return new DocumentHandle();
        }
    }
}
