<%@ WebService Language="C#" Class="Welbeza.StandInServices.ALDAMWS" %>
