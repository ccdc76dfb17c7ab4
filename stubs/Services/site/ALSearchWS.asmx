<%@ WebService Language="C#" Class="Welbeza.StandInServices.Search" %>
