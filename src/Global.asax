<%@ Application Codebehind="Global.asax.cs" Inherits="CALNELIA.Web.WebApiApplication" Language="C#" %>
