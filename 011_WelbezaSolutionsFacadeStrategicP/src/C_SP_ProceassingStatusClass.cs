/*
 * Holds the XML-serializable status of a processing run: completion flags for validation and
 * update, a validation status string, a list of keyed validation errors, and error and sandbox XML
 * text, all written under a STATUS root.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using Welbeza.ALSandbox;
using System.Xml.Serialization;
#endregion

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade   
 {
    [XmlRootAttribute("STATUS")]
    public struct SP_ProceassingStatusClass
    {

        [XmlElement("VALIDATIONCOMPLETE")]      
        public Boolean bValidationComplete;
        [XmlElement("VALIDATIONSUCCESSFUL")]       
        public String strValidationStatus;
        /// <summary>
        /// XmlElement on a list writes each item as its own VALIDATIONERRORS element directly under
        /// STATUS, with no wrapping element.
        /// </summary>
        [XmlElement("VALIDATIONERRORS")]       
        public List<SPErrorObject> ReturnValue;
        [XmlElement("UPDATIONCOMPLETE")]      
        public Boolean bUpdationComplete;
        [XmlElement("ERRORXMLCOLLECTION")]      
        public String strErrorXML;
        [XmlElement("SANDBOXXMLCOLLECTION")]      
        public String strSandboxXML;

        /// <summary>
        /// As a struct constructor, it must assign every field before returning.
        /// </summary>
        public SP_ProceassingStatusClass(Boolean ValidationComplete, String ValidationStatus,
               List<SPErrorObject> lst_ReturnValue, Boolean UpdationComplete, String ErorrXML, String SandboxXml)
           
        {
            bValidationComplete = ValidationComplete;
            strValidationStatus = ValidationStatus;
            // The list reference is stored as given, so later changes by the caller show here.
            ReturnValue = lst_ReturnValue;
            bUpdationComplete = UpdationComplete;
            strErrorXML = ErorrXML;
            strSandboxXML = SandboxXml;
        }
    }

    public struct SPErrorObject
    {
        [XmlElement("ID")]
        public String Key;
        [XmlElement("ERROROBJECT")]
        public BFRValidateError obj_BFRValidateError;
        /// <summary>
        /// Pairs a key, written as ID, with one validation error.
        /// </summary>
        public SPErrorObject(String strKey, BFRValidateError obj_error)
        {
            Key = strKey;
            obj_BFRValidateError = obj_error;
        }        
    }
}
