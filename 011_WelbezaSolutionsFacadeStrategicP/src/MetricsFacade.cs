/*
 * Forwards measurement type, measurement and KPI type operations, plus KPI recalculation, to the
 * strategic planner web service. The constructor fills one header with the session, user, tenant
 * and language. It overrides the proxy URL only when configuration supplies one, then attaches the
 * header, so every method call on the instance runs under that identity. Each method hands its
 * arguments straight to the proxy and returns its string result. XML passed by ref can be
 * rewritten by the service, and proxy exceptions reach the caller unchanged.
 */
using System;

using System.Xml.Xsl;
using System.Xml.XPath;

using Welbeza;
using Welbeza.Solutions.Facade.CommonFacade;
using Welbeza.WebServices.ALStrategicPlannerWS;

namespace Welbeza.Solutions.Facade.StrategicPlannerFacade
{
    /// <summary>
    /// Holds no state beyond the proxy, the header and the URL, all set once in the constructor and
    /// shared by every method.
    /// </summary>
    public class MetricsFacade : BaseFacade
    {
        private ALStrategicPlannerWS PlannerServiceObj;
        private ALServiceHeader RequestHeader;
        private string PlannerWSURL;

        public MetricsFacade(string SessionID, string UserID, string TenantName, string CurrentLanguage)
            : base(SessionID, UserID, TenantName, CurrentLanguage)
        {            
            //Create Header Collection
            RequestHeader                   = new ALServiceHeader();
            // Convert.ToUInt64 maps a null ID to 0 and throws on non-numeric or negative text, so
            // construction fails before any call is made.
            RequestHeader.SessionID         = Convert.ToUInt64(SessionID);
            RequestHeader.TenantName        = TenantName;
            RequestHeader.UserID            = Convert.ToUInt64(UserID);
            RequestHeader.Language          = CurrentLanguage;

            //Find the web service Url
            PlannerWSURL                    = GetWebServiceURL("ALStrategicPlannerWS");

            PlannerServiceObj               = new ALStrategicPlannerWS();
            // The proxy keeps its existing Url when configuration gives none.
            if (PlannerWSURL != null)
            {
                PlannerServiceObj.Url       = PlannerWSURL;
            }
            // Every later call on this proxy sends this header.
            PlannerServiceObj.ALServiceHeaderValue = RequestHeader;
        }

        #region Functions

        /// <summary>
        /// FieldCollectionXML chooses which fields come back. The list arrives in the out parameter
        /// and the returned string is the service result.
        /// </summary>
        public string GetAllMeasurementTypes(string FieldCollectionXML, out string MeasurementTypeList)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.GetAllMeasurementTypes(FieldCollectionXML, out MeasurementTypeList);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// The service's version of the new type replaces MeasurementTypeXML through the ref
        /// parameter.
        /// </summary>
        public string CreateMeasurementType(ref string MeasurementTypeXML)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.CreateMeasurementType(ref MeasurementTypeXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// The IDs travel as a single string, in whatever list format the service accepts; nothing
        /// is parsed here.
        /// </summary>
        public string DeleteMeasurementTypes(string MeasurementTypeIDList)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.DeleteMeasurementTypes(MeasurementTypeIDList); 
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string UpdateMeasurementType(ref string MeasurementTypeXML)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.UpdateMeasurementType(ref MeasurementTypeXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Creates a single measurement; CreateMeasurements below sends a whole collection in one
        /// call.
        /// </summary>
        public string CreateMesurement(ref string MesurementXML)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.CreateMesurement(ref MesurementXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string CreateMeasurements(ref string MeasurementCollectionXML)
        {
            string err                                  = null;

            try
            {
                // The collection XML goes out and comes back through the same ref variable.
                err                                     = PlannerServiceObj.CreateMeasurements(ref MeasurementCollectionXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// MesurementXML is ref, so the caller must assign it first; the service's answer replaces
        /// it.
        /// </summary>
        public string GetMesurement(string MesurementID, ref string MesurementXML)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.GetMesurement(MesurementID, ref MesurementXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string UpdateMesurement(ref string MesurementXML)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.UpdateMesurement(ref MesurementXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Deletes one measurement by its string ID; DeleteMesurements takes a list.
        /// </summary>
        public string DeleteMesurement(string MesurementID)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.DeleteMesurement(MesurementID);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string DeleteMesurements(string MesurementIDList)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.DeleteMesurements(MesurementIDList);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Unlike the other methods there is no out or ref parameter, so the returned string is the
        /// only data the caller gets back from the list request.
        /// </summary>
        public string GetMesurementList(string Filter)
        {
            string err                                  = null;

            try
            {
                err                                     = PlannerServiceObj.GetMesurementList(Filter);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string UpdateMesurements(ref string MesurementCollectionXML)
        {
            string err                                  = null;

            try
            {
                // Forwards to the proxy's UpdateMeasurements, whose spelling differs from this
                // wrapper's name. The collection XML returns through the same ref variable.
                err                                     = PlannerServiceObj.UpdateMeasurements(ref MesurementCollectionXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string CreateKPIType(ref string KPITypeXML)
        {
            string err                                  = null;

            try
            {
                // The ref parameter lets the service hand its version of the new KPI type back in
                // the caller's variable.
                err                                     = PlannerServiceObj.CreateKPIType(ref KPITypeXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// This method is used to update an existing KPIType.
        /// </summary>
        /// <param name="KPITypeXML"></param>
        /// <returns></returns>
        public string UpdateKPIType(ref string KPITypeXML)
        {
            string err                                  = null;

            try
            {
                // The updated KPI type goes out and any reply from the service replaces it in
                // place.
                err                                     = PlannerServiceObj.UpdateKPIType(ref KPITypeXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string DeleteKPITypes(string KPITypeIDCollectionXML)
        {
            string err                                  = null;

            try
            {
                // The collection is passed as one string, unchanged.
                err                                     = PlannerServiceObj.DeleteKPITypes(KPITypeIDCollectionXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// This method recalculates get the calculated KPIs.
        /// </summary>
        /// <param name="EntityID"></param>
        /// <param name="EntityTypeName"></param>
        /// <param name="MeasurementIDs"></param>
        /// <param name="IsMeasurementDeleted"></param>
        /// <param name="KPIListXML"></param>
        /// <returns></returns>
        public string RecalculateKPIs(ulong EntityID, string EntityTypeName, string MeasurementIDs, bool IsMeasurementDeleted, out string KPIListXML)
        {
            string err                                  = null;

            try
            {
                // Must be assigned before it can be passed by ref. Starting at null means the
                // caller sees null if the service leaves it untouched.
                KPIListXML                              = null;

                // The proxy takes a ref parameter, and this method turns it into an out parameter,
                // so the recalculated KPI list reaches the caller through KPIListXML.
                err                                     = PlannerServiceObj.RecalculateKPIs(EntityID, EntityTypeName, MeasurementIDs, IsMeasurementDeleted, ref KPIListXML);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public string RecalculateAllKPIs (ulong KPITypeID)
        {
            string err = null;
            try
            {
                // Only a KPI type ID is sent and no KPI XML comes back; the returned string is the
                // service result.
                err = PlannerServiceObj.RecalculateAllKPIs(KPITypeID);
                return err;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion

    }
}
