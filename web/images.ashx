<%@ WebHandler Language="C#" Class="DRADELIN.Images.Web.ImagesHandler" %>
