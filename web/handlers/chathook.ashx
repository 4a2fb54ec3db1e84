<%@ WebHandler Language="C#" Class="ChatHookHandler" %>
