<%@ Application Codebehind="src/Global.asax.cs" Inherits="Gallerel.WebApi.WebApiApplication" Language="C#" %>
