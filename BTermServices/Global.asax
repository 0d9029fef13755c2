<%@ Application Inherits="BTermServices.MvcApplication" Language="C#" %>
