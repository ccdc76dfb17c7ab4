using System;
using System.Globalization;
using System.Xml;
using Welbeza.Services.Engines;
using Welbeza.Solutions.Facade.CommonFacade;

namespace Welbeza.Solutions.Facade.CurrencyConversionFacade
{
    /// <summary>
    /// Converts amounts between currencies over the tenant's rate table in the entity store:
    /// CURRENCYRATE records with FROMCURRENCY, TOCURRENCY, RATE (TO units per FROM unit) and
    /// EFFECTIVEDATE (DAY/MONTH/YEAR). The rate used is the latest one in effect on the given date;
    /// a rate stored the other way round is used inverted.
    /// </summary>
    public class CurrencyConversionClass : BaseFacade
    {
        public CurrencyConversionClass(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {
        }

        /// <summary>
        /// Converts every element of AmountXML that has CURRENCY and AMOUNT children into ToCurrency.
        /// Returns null and the converted XML in ConvertedXML, or error XML when a rate is missing.
        /// Amounts are read and written in the thread's culture, as the callers write them.
        /// </summary>
        public string ConvertToCurrencyType(string AmountXML, string ToCurrency, DateTime ConversionDate, out string ConvertedXML)
        {
            XmlDocument amountDocument = new XmlDocument();
            XmlDocument rates = new EntityStore(TenantName).Load("CURRENCYRATE");
            ConvertedXML = null;
            amountDocument.LoadXml(AmountXML);
            foreach (XmlElement amountNode in amountDocument.SelectNodes("//*[CURRENCY and AMOUNT]"))
            {
                XmlNode currencyNode = amountNode.SelectSingleNode("CURRENCY");
                XmlNode valueNode = amountNode.SelectSingleNode("AMOUNT");
                string fromCurrency = currencyNode.InnerText.Trim();
                double amount;
                if (!double.TryParse(valueNode.InnerText.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out amount))
                {
                    return ErrorXML("ERR_CURRENCY_INVALID_AMOUNT");
                }
                double rate;
                if (!FindRate(rates, fromCurrency, ToCurrency, ConversionDate, out rate))
                {
                    return ErrorXML("ERR_CURRENCY_RATE_NOT_FOUND");
                }
                currencyNode.InnerText = ToCurrency;
                valueNode.InnerText = (amount * rate).ToString("R", CultureInfo.CurrentCulture);
            }
            ConvertedXML = amountDocument.OuterXml;
            return null;
        }

        private static bool FindRate(XmlDocument Rates, string FromCurrency, string ToCurrency, DateTime ConversionDate, out double Rate)
        {
            DateTime bestDate = DateTime.MinValue;
            bool found = false;
            Rate = 1;
            if (string.Equals(FromCurrency, ToCurrency, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            foreach (XmlElement record in Rates.DocumentElement.SelectNodes("CURRENCYRATE"))
            {
                string from = Text(record, "FROMCURRENCY");
                string to = Text(record, "TOCURRENCY");
                bool direct = string.Equals(from, FromCurrency, StringComparison.OrdinalIgnoreCase) && string.Equals(to, ToCurrency, StringComparison.OrdinalIgnoreCase);
                bool inverse = string.Equals(from, ToCurrency, StringComparison.OrdinalIgnoreCase) && string.Equals(to, FromCurrency, StringComparison.OrdinalIgnoreCase);
                double value;
                if ((!direct && !inverse) || !double.TryParse(Text(record, "RATE"), NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value <= 0)
                {
                    continue;
                }
                DateTime effective = DateTime.MinValue;
                XmlNode dateNode = record.SelectSingleNode("EFFECTIVEDATE");
                if (dateNode != null && dateNode.SelectSingleNode("YEAR") != null)
                {
                    effective = new DateTime(int.Parse(Text(dateNode, "YEAR")), int.Parse(Text(dateNode, "MONTH")), int.Parse(Text(dateNode, "DAY")));
                }
                if (effective > ConversionDate.Date || (found && effective < bestDate))
                {
                    continue;
                }
                bestDate = effective;
                Rate = direct ? value : 1 / value;
                found = true;
            }
            return found;
        }

        private static string Text(XmlNode Node, string Name)
        {
            XmlNode child = Node.SelectSingleNode(Name);
            return child == null ? "" : child.InnerText.Trim();
        }

        private string ErrorXML(string ErrorCode)
        {
            ALErrorCommon error = new ALErrorCommon();
            error.AppendError(ErrorCode, GetType().ToString(), "ConvertToCurrencyType");
            return error.ErrorCollectionXML;
        }
    }
}
