using System.Text;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// One object-manager operation: <OPERATION><OBJECTNAME/><METHOD/><PARAM Name='...'>value or XML</PARAM>...</OPERATION>.
    /// </summary>
    public partial class Operation
    {
        private string m_ObjectName;
        private string m_Method;
        private StringBuilder m_Parameters = new StringBuilder();

        public Operation(string ObjectName, string Method)
        {
            m_ObjectName = ObjectName;
            m_Method = Method;
        }

        // The value goes in as it is: XML for INPUTXML, plain names and IDs for the others.
        public void AddParameter(string Name, string Value)
        {
            m_Parameters.Append("<PARAM Name='" + Name + "'>" + Value + "</PARAM>");
        }

        public string Xml
        {
            get
            {
                return "<OPERATION><OBJECTNAME>" + m_ObjectName + "</OBJECTNAME><METHOD>" + m_Method + "</METHOD>"
                    + m_Parameters.ToString() + "</OPERATION>";
            }
        }
    }
}
