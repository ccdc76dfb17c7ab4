<%@ WebService Language="C#" Class="Welbeza.StandInServices.InfrastructureService" %>
