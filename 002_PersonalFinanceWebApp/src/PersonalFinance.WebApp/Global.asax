<%@ Application Inherits="PersonalFinance.MvcApplication" Language="C#" %>
