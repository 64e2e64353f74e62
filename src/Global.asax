<%@ Application Inherits="Parametricao.Global" Language="C#" %>
