<%@ Application Codebehind="src/Global.asax.cs" Inherits="Gallerel.WebClient.MvcApplication" Language="C#" %>
