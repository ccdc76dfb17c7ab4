using System.Diagnostics.CodeAnalysis;
using System.Web.UI.WebControls;
using Welbeza.Solutions;


namespace Welbeza.Solutions
{
	/// <summary>
	/// DATELIMIT Enumartor
	/// </summary>
	public enum DATELIMIT { UPPER, LOWER };
}
