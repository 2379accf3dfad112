// Stand-in for Dot.StreamObject, the report writer that no registry serves: Wxf writes plain XML.
using System.Xml.Linq;

namespace Dot.StreamObject
{
    public class AttributeMapping
    {
        public string Name { get; set; }
        public string Caption { get; set; }
    }

    public class Wxf
    {
        private XElement _Root = new XElement("Wxf");
        private XElement _Declare = new XElement("Declare");
        private XElement _Rows = new XElement("Rows");
        private XElement _Row;

        public object this[string name]
        {
            set { _Row.Add(new XElement("Field", new XAttribute("Name", name), value)); }
        }

        public void XDeclareStart()
        {
            _Root.Add(_Declare);
        }

        public void Variable(string name, string value, string type = "string")
        {
            _Declare.Add(new XElement("Variable", new XAttribute("Name", name), new XAttribute("Type", type), value));
        }

        public void XDeclare(AttributeMapping mapping)
        {
            _Declare.Add(new XElement("Column", new XAttribute("Name", mapping.Name), new XAttribute("Caption", mapping.Caption)));
        }

        public void XDeclareFinal()
        {
            _Root.Add(_Rows);
        }

        public void AddNew()
        {
            _Row = new XElement("Row");
        }

        public void Update()
        {
            _Rows.Add(_Row);
        }

        public override string ToString()
        {
            return _Root.ToString();
        }
    }
}
