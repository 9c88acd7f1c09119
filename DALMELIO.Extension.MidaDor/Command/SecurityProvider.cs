/*
 * Provides ISecurityHandleProvider by creating SecurityHandler instances, either configured from
 * an XML node, model and directory, or left unconfigured for decryption and verification.
 */
using DALMELIO.Core.Security;
using DALMELIO.Core.ViewModels;
using DALMELIO.Extension.MidaDor.Util;
using System.Xml;

namespace DALMELIO.Extension.MidaDor.Command
{
    public class SecurityProvider : ISecurityHandleProvider
    {
        public ISecurityHandler CreateHandler(XmlNode config, BaseDataModel model, string dir)
        {
            return new SecurityHandler(config, model, dir);
        }

        public ISecurityHandler CreateHandler()
        {
            return new SecurityHandler();
        }
    }
}
