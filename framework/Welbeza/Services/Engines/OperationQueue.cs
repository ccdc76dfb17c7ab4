using System.Text;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// The operations that one OMInterface.Execute applies: <INPUTXML>OPERATION...<TRANSACTION>TRUE|FALSE</TRANSACTION></INPUTXML>.
    /// </summary>
    public partial class OperationQueue
    {
        private bool m_Transaction;
        private StringBuilder m_Operations = new StringBuilder();

        public OperationQueue(bool Transaction)
        {
            m_Transaction = Transaction;
        }

        public void AddOperation(Operation Operation)
        {
            m_Operations.Append(Operation.Xml);
        }

        public string Xml
        {
            get
            {
                return "<INPUTXML>" + m_Operations.ToString() + "<TRANSACTION>" + (m_Transaction ? "TRUE" : "FALSE") + "</TRANSACTION></INPUTXML>";
            }
        }
    }
}
