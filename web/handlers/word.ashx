<%@ WebHandler Language="C#" Class="WordHandler" %>
