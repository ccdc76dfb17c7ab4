using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.ALSandbox
{
    /// <summary>
    /// Validation result of one sandbox row. Every flag but the two warnings is an error.
    /// </summary>
    public class BFRValidateError
    {
        public bool SchemaInvalid;
        public bool NegativeAmount;
        public bool ChildrenBudgetedMoreThanParent;
        public bool ForecastedMoreThanBudgetedWarning;
        public bool ForecastedWhenZeroBudgetedWarning;
    }

    /// <summary>
    /// A budget and forecast reallocation sandbox: the edited plan tree (data structure XML file,
    /// /BudgetReAllocationSandbox/PLAN or /PLAN, rows PLAN and MARKETINGACTIVITY with their ID,
    /// ALLOCATEDAMOUNT and FORECASTEDAMOUNT) checked against its schema and the budget rules.
    /// </summary>
    public class BudgetForecastSandbox : BaseFacade
    {
        public string SandboxName { get; set; }
        public string XSDPath { get; set; }
        public string DatastructXMLPath { get; set; }

        public BudgetForecastSandbox(string SessionID, string UserID, string TenantName, string CurrentLanguage, string SolutionName)
            : base(SessionID, UserID, TenantName, CurrentLanguage, SolutionName)
        {
        }

        public string GetDataStructureXML()
        {
            return File.ReadAllText(DatastructXMLPath);
        }

        /// <summary>
        /// Operation VALIDATE adds one BFRValidateError per failing row (key: the row's ID, "SCHEMA"
        /// for schema errors) to the Dictionary&lt;string, BFRValidateError&gt; passed in Errors.
        /// SandboxXML, when not empty, is validated in place of the data structure file.
        /// </summary>
        public void Perform(string SandboxXML, string Operation, ref object Errors, object OperationArguments)
        {
            Dictionary<string, BFRValidateError> errors = (Dictionary<string, BFRValidateError>)Errors;
            XmlDocument sandbox = new XmlDocument();
            if (!string.Equals(Operation, "VALIDATE", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Unknown sandbox operation: " + Operation, "Operation");
            }
            if (!string.IsNullOrEmpty(XSDPath) && File.Exists(XSDPath))
            {
                sandbox.Schemas.Add(null, XSDPath);
            }
            sandbox.LoadXml(string.IsNullOrEmpty(SandboxXML) ? GetDataStructureXML() : SandboxXML);
            if (sandbox.Schemas.Count > 0)
            {
                sandbox.Validate(delegate(object sender, ValidationEventArgs e)
                {
                    GetError(errors, "SCHEMA").SchemaInvalid = true;
                });
            }
            foreach (XmlElement row in sandbox.SelectNodes("//PLAN|//MARKETINGACTIVITY"))
            {
                string rowID = Text(row, row.LocalName + "ID");
                double budgeted = Amount(row, "ALLOCATEDAMOUNT");
                double forecasted = Amount(row, "FORECASTEDAMOUNT");
                double childrenBudgeted = 0;
                foreach (XmlElement child in row.SelectNodes("*/MARKETINGACTIVITY|MARKETINGACTIVITY"))
                {
                    childrenBudgeted += Amount(child, "ALLOCATEDAMOUNT");
                }
                if (budgeted < 0 || forecasted < 0)
                {
                    GetError(errors, rowID).NegativeAmount = true;
                }
                if (childrenBudgeted > budgeted)
                {
                    GetError(errors, rowID).ChildrenBudgetedMoreThanParent = true;
                }
                if (budgeted == 0 && forecasted > 0)
                {
                    GetError(errors, rowID).ForecastedWhenZeroBudgetedWarning = true;
                }
                else if (forecasted > budgeted)
                {
                    GetError(errors, rowID).ForecastedMoreThanBudgetedWarning = true;
                }
            }
        }

        private static BFRValidateError GetError(Dictionary<string, BFRValidateError> Errors, string Key)
        {
            BFRValidateError error;
            if (!Errors.TryGetValue(Key, out error))
            {
                error = new BFRValidateError();
                Errors.Add(Key, error);
            }
            return error;
        }

        private static string Text(XmlNode Node, string Name)
        {
            XmlNode child = Node.SelectSingleNode(Name);
            return child == null ? "" : child.InnerText.Trim();
        }

        private static double Amount(XmlNode Node, string Name)
        {
            double value;
            return double.TryParse(Text(Node, Name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
