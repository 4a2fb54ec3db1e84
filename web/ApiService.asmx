<%@ WebService Language="C#" Class="ApiService" %>
