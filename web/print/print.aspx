<%@ Page Language="C#" AutoEventWireup="true" Inherits="Print" %>
