// Stand-in for the host's view models (DALMELIO.Core.ViewModels) over the open solution's data
// document (root element DALMELIO).
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using DALMELIO.Core.GEB7ServiceManager;

namespace DALMELIO.Core.ViewModels
{
    public class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return true;
        }
    }

    public abstract class BaseDataModel : ViewModel
    {
        public abstract XmlNode Node { get; }

        /// <summary>
        /// Reads attribute name of the node (or of the child at childPath), else the Value (or the
        /// given attribute) of the child element name; defaultValue, else "", when neither exists.
        /// </summary>
        public string GetValue(string name, string defaultValue = null, string childPath = null, string attribute = null)
        {
            XmlNode node = childPath == null ? Node : Node?.SelectSingleNode(childPath);
            string value = attribute == null ? node.GetValue(name) : node?.SelectSingleNode(name).GetSafeAttributeValue(attribute);
            return string.IsNullOrEmpty(value) ? defaultValue ?? string.Empty : value;
        }

        /// <summary>Writes where GetValue reads, adding &lt;name Value=…/&gt; when neither exists.</summary>
        public void SetValue(string name, object value, bool notify = true)
        {
            XmlElement node = (XmlElement)Node;
            string text = value.ToSafeString();
            if (node.HasAttribute(name))
            {
                node.SetAttribute(name, text);
            }
            else
            {
                XmlElement child = node.SelectSingleNode(name) as XmlElement;
                if (child == null)
                {
                    child = (XmlElement)node.AppendChild(node.OwnerDocument.CreateElement(name));
                }
                child.SetAttribute("Value", text);
            }
            if (notify)
            {
                OnPropertyChanged(name);
            }
        }
    }

    /// <summary>The node at a path under the data root (null: the root itself), or a given node.</summary>
    public class DataModel : BaseDataModel
    {
        private readonly string path;
        private readonly XmlNode node;

        public DataModel(object pathOrNode = null)
        {
            node = pathOrNode as XmlNode;
            path = pathOrNode as string;
        }

        public override XmlNode Node
        {
            get
            {
                if (node != null)
                {
                    return node;
                }
                XmlElement root = SlnService.CurrentSln.Data.DocumentElement;
                return string.IsNullOrEmpty(path) ? root : root.SelectSingleNode(path);
            }
        }

        public XmlNode GNode() => Node;

        public XmlDocument GDoc() => node != null ? node.OwnerDocument : SlnService.CurrentSln.Data;
    }
}
