using System.Collections.Generic;
using System.Linq;

namespace Welbeza.Services.Engines
{
    /// <summary>
    /// The operations that one OMInterface.Execute applies: <INPUTXML>OPERATION...<TRANSACTION>TRUE|FALSE</TRANSACTION></INPUTXML>.
    /// Each operation is read when Xml is built, so a parameter added after AddOperation goes with it.
    /// </summary>
    public partial class OperationQueue
    {
        private bool m_Transaction;
        private List<Operation> m_Operations = new List<Operation>();

        public OperationQueue(bool Transaction)
        {
            m_Transaction = Transaction;
        }

        public void AddOperation(Operation Operation)
        {
            m_Operations.Add(Operation);
        }

        public string Xml
        {
            get
            {
                return "<INPUTXML>" + string.Concat(m_Operations.Select(o => o.Xml)) + "<TRANSACTION>" + (m_Transaction ? "TRUE" : "FALSE") + "</TRANSACTION></INPUTXML>";
            }
        }
    }
}
