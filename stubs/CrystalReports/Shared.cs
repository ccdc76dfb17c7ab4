// Stands in for the Crystal Reports runtime (CrystalDecisions.Shared), which can't be had here: the parameter
// fields and values, the connection information and the export formats that the program calls, nothing more.
using System.Collections.Generic;

namespace CrystalDecisions.Shared
{
    public abstract class ParameterValue
    {
    }

    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }
    }

    public class ParameterValues : List<ParameterValue>
    {
    }

    public class ParameterField
    {
        private readonly ParameterValues currentValues = new ParameterValues();

        public string ParameterFieldName { get; set; }

        public ParameterValues CurrentValues
        {
            get { return currentValues; }
        }
    }

    public class ParameterFields : List<ParameterField>
    {
    }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    public enum ExportFormatType
    {
        WordForWindows,
        Excel,
        PortableDocFormat,
        ExcelRecord
    }
}
