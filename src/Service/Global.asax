<%@ Application Codebehind="Global.asax.cs" Inherits="Service.Global" Language="C#" %>
