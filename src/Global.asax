<%@ Application Codebehind="Global.asax.cs" Inherits="ZeusLite.WebApiApplication" Language="C#" %>
