<%@ WebHandler Language="C#" Class="DRADELIN.Users.AuthHandler" %>
