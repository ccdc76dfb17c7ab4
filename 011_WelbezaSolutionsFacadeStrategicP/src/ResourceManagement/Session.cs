/*
 * Holds one user's session context as plain mutable strings, with no validation, parsing or shared
 * state, so callers read and write each value directly.
 */
namespace Welbeza.Solutions.Facade.StrategicPlannerFacade.ResourceManagement
{
    public class Session
    {
        public Session()
        { }
        /// <summary>
        /// Every string field starts empty rather than null, so a new Session can be read without
        /// null checks, though the setters still accept null.
        /// </summary>
        private string _sessionID = "";
        private string _tenant = "";
        private string _language = "";
        private string _userID = "";
        private string _solutionName = "";
        private string _screenName = "";
        private string _controlID = "";
        /// <summary>
        /// Both XML fields hold raw text that nothing here parses or checks.
        /// </summary>
        private string _personalizationXML = "";
        private string _buPlanMapXML = "";


        /// <summary>
        /// Theme is the only field with a non-empty default, "Default", kept until ThemeName is
        /// set.
        /// </summary>
        private string m_ThemeName = "Default";

        public string SessionID
        {
            get { return _sessionID; }
            set { _sessionID = value; }
        }

        public string Tenant
        {
            get { return _tenant; }
            set { _tenant = value; }
        }

        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public string UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        public string SolutionName
        {
            get { return _solutionName; }
            set { _solutionName = value; }
        }
        public string ThemeName
        {
            get { return m_ThemeName; }
            set { m_ThemeName = value; }
        }
        public string ScreenName
        {
            get { return _screenName; }
            set { _screenName = value; }
        }
        public string ControlID
        {
            get { return _controlID; }
            set { _controlID = value; }
        }
        public string PersonalizationXML
        {
            get { return _personalizationXML; }
            set { _personalizationXML = value; }
        }
        /// <summary>
        /// Like every property here, it passes straight through and does not affect the other
        /// values.
        /// </summary>
        public string BUPlanMapXML
        {
            get { return _buPlanMapXML; }
            set { _buPlanMapXML = value; }
        }
    }
}
