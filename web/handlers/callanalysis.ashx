<%@ WebHandler Language="C#" Class="CallAnalysisHandler" %>
