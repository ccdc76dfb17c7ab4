using System;
using System.Xml;

namespace Welbeza.Solutions.Facade.CommonFacade
{
    /// <summary>
    /// Form helpers of the facades.
    /// </summary>
    public class FormFacade : BaseFacade
    {
        public FormFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// The reverse of BaseFacade.ConvertSeparatorToDelimiterSeparator: splits a stored
        /// multi-select value on the tenant's delimiter (CONFIGURATION/SEPARATOR/MULTISELECTSEPARATOR/
        /// SEPARATORVALUE) and joins the parts with Separator. Without that setting, or when the value
        /// holds no delimiter, Result is null and Parts holds the value alone.
        /// </summary>
        public void ConvertDelimiterSeparatorToSeparator(string Value, string Separator, out string Result, out string[] Parts, bool RemoveEmptyParts)
        {
            XmlNode SeparatorNode = null;
            XmlNode SeparatorValueNode = null;

            Result = null;
            Parts = new string[] { Value };
            if (string.IsNullOrEmpty(Value))
            {
                return;
            }
            Welbeza.ALCommon.GetTenantSettingNode(TenantName, "CONFIGURATION/SEPARATOR/MULTISELECTSEPARATOR", ref SeparatorNode);
            if (SeparatorNode != null)
            {
                SeparatorValueNode = SeparatorNode.SelectSingleNode("SEPARATORVALUE");
            }
            if (SeparatorValueNode == null || string.IsNullOrEmpty(SeparatorValueNode.InnerText) || !Value.Contains(SeparatorValueNode.InnerText))
            {
                return;
            }
            Parts = Value.Split(new string[] { SeparatorValueNode.InnerText }, RemoveEmptyParts ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
            Result = string.Join(Separator, Parts);
        }
    }
}
