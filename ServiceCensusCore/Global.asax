<%@ Application Inherits="ServiceCensusCore.Controllers.MvcApplication" Language="C#" %>
