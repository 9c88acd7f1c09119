// Stand-in for AxiWebAssistLib.AxiWebAssist, the reader's helper control: keeps the named
// parameters (such as the authorisation code) it is given.
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxiWebAssistLib
{
    public class AxiWebAssist : Control, ISupportInitialize
    {
        readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public AxHost.State OcxState { get; set; }
        public void BeginInit() { }
        public void EndInit() { }

        public void SetParamByName(string name, string value) => parameters[name] = value;
    }
}
