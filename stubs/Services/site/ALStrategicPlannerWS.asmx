<%@ WebService Language="C#" Class="Welbeza.StandInServices.ALStrategicPlannerWS" %>
